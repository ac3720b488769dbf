using System;
using System.Data;
using System.IO;
using SubSonic;
using Xunit;

namespace DataAccess.Tests
{
    public class TblCusFolderTests
    {
        static TblCusFolderTests()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(directory, "DataAccess.db"));
            DataService.GetInstance("DataAccess").ExecuteScalar(new QueryCommand(File.ReadAllText(Path.Combine(directory, "Schema.sql")), "DataAccess"));
        }

        private static TblCusFolder SavedFolder(string followCode)
        {
            TblCusFolder folder = new TblCusFolder { FollowCode = followCode, Type = 1 };
            folder.Save();
            return folder;
        }

        [Fact]
        public void InsertAndSaveAddRows()
        {
            TblCusFolder.Insert(null, 4, "insert", new DateTime(2026, 1, 2), null, true, "Lawyer", null, null, null);
            TblCusFolder inserted = new TblCusFolder("FollowCode", "insert");
            Assert.Equal(4, inserted.Type);
            Assert.Equal(new DateTime(2026, 1, 2), inserted.RegDate);
            Assert.Equal(true, inserted.IsDone);

            TblCusFolder saved = SavedFolder("save");
            Assert.False(saved.IsNew);
            Assert.True(saved.Id > inserted.Id);
            Assert.Equal("save", new TblCusFolder(saved.Id).FollowCode);
        }

        [Fact]
        public void UpdateWritesEveryValue()
        {
            TblCusFolder folder = SavedFolder("before");
            TblCusFolder.Update(folder.Id, null, null, "after", null, null, false, null, "changed", null, null);
            TblCusFolder loaded = new TblCusFolder(folder.Id);
            Assert.Equal("after", loaded.FollowCode);
            Assert.Equal("changed", loaded.Description);
            Assert.Null(loaded.Type);
        }

        [Fact]
        public void LoadByKeyAndByColumn()
        {
            TblCusFolder folder = SavedFolder("load");
            TblCusFolder byKey = new TblCusFolder(folder.Id);
            Assert.True(byKey.IsLoaded);
            Assert.Equal("load", byKey.FollowCode);
            Assert.Equal(folder.Id, new TblCusFolder("FollowCode", "load").Id);

            TblCusFolder missing = new TblCusFolder(-1);
            Assert.False(missing.IsLoaded);
            Assert.Null(missing.FollowCode);
        }

        [Fact]
        public void ForeignKeysFollowCustomerAndExpert()
        {
            TblCustomer customer = new TblCustomer();
            customer.Save();
            TblExpert expert = new TblExpert();
            expert.Save();
            TblCusFolder folder = new TblCusFolder { TblCustomer = customer, TblExpert = expert };
            Assert.Equal(customer.Id, folder.CusId);
            Assert.Equal(customer.Id, folder.TblCustomer.Id);
            Assert.Equal(expert.Id, folder.TblExpert.Id);

            folder.ExpertId = null;
            folder.CusId = -1;
            Assert.Null(folder.TblExpert);
            Assert.Null(folder.TblCustomer);
        }

        [Fact]
        public void QueryChainsEqualityCriteria()
        {
            SavedFolder("query");
            new TblCusFolder { FollowCode = "query", Type = 2 }.Save();
            using (IDataReader reader = TblCusFolder.CreateQuery().WHERE("FollowCode", "query").WHERE("Type", 2).ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal(2, reader["Type"]);
                Assert.False(reader.Read());
            }
        }

        [Fact]
        public void FolderFilterDropsFoldersThatDoNotMatch()
        {
            TblCusFolderCollection folders = new TblCusFolderCollection();
            folders.Add(new TblCusFolder { FollowCode = "keep", Type = 1 });
            folders.Add(new TblCusFolder { FollowCode = "drop", Type = 1 });
            folders.Add(new TblCusFolder { FollowCode = "keep", Type = 2 });
            folders.Where("FollowCode", "keep").Where("Type", 1).Filter();
            Assert.Equal(1, Assert.Single(folders).Type);

            folders.Filter();
            Assert.Single(folders);
        }

        [Fact]
        public void PersonalizationFilterDropsRowsOfOtherUsers()
        {
            Guid user = Guid.NewGuid();
            Aspnet_PersonalizationPerUserCollection rows = new Aspnet_PersonalizationPerUserCollection();
            rows.Add(new Aspnet_PersonalizationPerUser { UserId = Guid.NewGuid() });
            rows.Add(new Aspnet_PersonalizationPerUser { UserId = user });
            Assert.Equal(user, Assert.Single(rows.Where("UserId", user).Filter()).UserId);
        }

        [Fact]
        public void SchemaDescribesTheTableAndTheRecord()
        {
            IActiveRecord folder = SavedFolder("schema");
            Assert.Equal("TblCusFolder", folder.TableName);
            Assert.Equal("DataAccess", folder.ProviderName);
            Assert.Same(TblCusFolder.Schema, folder.GetSchema());
            Assert.Equal("CusId", TblCusFolder.CusIdColumn.ColumnName);
            Assert.Equal(DbType.DateTime, folder.GetDBType("RegDate"));
            Assert.Equal(((TblCusFolder)folder).Id, folder.GetPrimaryKeyValue());
            Assert.Equal(11, folder.GetColumnSettings().Count);
        }

        [Fact]
        public void CommandsAreBuiltWithoutRunning()
        {
            IActiveRecord folder = new TblCusFolder { FollowCode = "command" };
            QueryCommand insert = folder.GetSaveCommand("tester");
            Assert.StartsWith("INSERT INTO [TblCusFolder] ([CusId], [Type], [FollowCode]", insert.CommandSql);
            Assert.Equal("command", insert.Parameters["@FollowCode"]);
            Assert.False(new TblCusFolder("FollowCode", "command").IsLoaded);

            folder.MarkOld();
            folder.SetColumnValue("ID", 5);
            Assert.EndsWith("[ExpDescription] = @ExpDescription WHERE [ID] = @ID", folder.GetUpdateCommand("tester").CommandSql);
            Assert.Equal(5, folder.GetSaveCommand().Parameters["@ID"]);
            Assert.Equal("SELECT * FROM [TblCusFolder] WHERE [ID] = @p0", folder.GetSelectCommand().CommandSql);
        }
    }
}
