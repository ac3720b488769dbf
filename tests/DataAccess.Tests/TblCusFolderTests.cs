/*
 * xUnit tests that drive the folder record and the personalization record through the ActiveRecord
 * layer against one database. The static constructor rebuilds that database once, and every test
 * then shares it without cleanup, so each test gives its rows its own FollowCode to find them
 * again. Some tests change static column settings such as MaxLength and DefaultSetting, which
 * every record of the table shares, and restore them in finally blocks. The post tests set
 * HttpContext.Current around a fake POST request and clear it afterwards.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using SubSonic;
using Xunit;

namespace DataAccess.Tests
{
    public class TblCusFolderTests
    {
        /// <summary>
        /// A static constructor runs once, before the first test creates an instance of this class.
        /// From then on, rows saved by earlier tests stay in the database.
        /// </summary>
        static TblCusFolderTests()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(directory, "DataAccess.db"));
            DataService.GetInstance("DataAccess").ExecuteScalar(new QueryCommand(File.ReadAllText(Path.Combine(directory, "Schema.sql")), "DataAccess"));
        }

        /// <summary>
        /// A new folder saves through an INSERT. Because the key auto-increments, Save loads the
        /// returned row id into Id, so callers can reload the folder by it.
        /// </summary>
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

            // This reloads by the Id that Save filled in, which proves that the INSERT reached the
            // database.
            Assert.Equal("save", new TblCusFolder(SavedFolder("save").Id).FollowCode);
        }

        [Fact]
        public void UpdateWritesEveryValue()
        {
            TblCusFolder folder = SavedFolder("before");
            // Type was 1 and is now null, which shows that Update overwrites columns passed as
            // null rather than skipping them.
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
            Assert.Equal("load", new TblCusFolder(folder.Id).FollowCode);
            Assert.Equal(folder.Id, new TblCusFolder("FollowCode", "load").Id);
            // No row has ID -1, so the reader's first Read is false, nothing is loaded and
            // IsLoaded stays false.
            Assert.False(new TblCusFolder(-1).IsLoaded);
        }

        [Fact]
        public void ForeignKeysFollowCustomerAndExpert()
        {
            TblCustomer customer = new TblCustomer();
            customer.Save();
            TblExpert expert = new TblExpert();
            expert.Save();
            TblCusFolder folder = new TblCusFolder { TblCustomer = customer, TblExpert = expert };
            Assert.Equal(customer.Id, folder.TblCustomer.Id);
            Assert.Equal(expert.Id, folder.TblExpert.Id);

            // The lookups follow the key columns. A null ExpertId gives no expert, and CusId -1
            // matches no customer.
            folder.ExpertId = null;
            folder.CusId = -1;
            Assert.Null(folder.TblExpert);
            Assert.Null(folder.TblCustomer);
        }

        [Fact]
        public void QueryChainsEqualityCriteria()
        {
            SavedFolder("query");
            // Two folders now share FollowCode "query" with Types 1 and 2. The chained criteria
            // become WHERE [FollowCode] = @p0 AND [Type] = @p1, so exactly one row matches.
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
            // Of the three folders, only the first matches both criteria. The second Filter call
            // still leaves that one folder.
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
            Assert.Equal(DbType.DateTime, folder.GetDBType("RegDate"));
            Assert.Equal(((TblCusFolder)folder).Id, folder.GetPrimaryKeyValue());
            // The record holds one setting per schema column, made on the first call to
            // GetColumnSettings, which gives 11 for this table.
            Assert.Equal(11, folder.GetColumnSettings().Count);
        }

        [Fact]
        public void CommandsAreBuiltWithoutRunning()
        {
            // Building the save command runs no SQL, and the later load by "command" finding
            // nothing confirms it. ID is left out of the INSERT because it auto-increments, so the
            // column list starts at CusId.
            IActiveRecord folder = new TblCusFolder { FollowCode = "command" };
            QueryCommand insert = folder.GetSaveCommand("tester");
            Assert.StartsWith("INSERT INTO [TblCusFolder] ([CusId], [Type], [FollowCode]", insert.CommandSql);
            Assert.Equal("command", insert.Parameters["@FollowCode"]);
            Assert.False(new TblCusFolder("FollowCode", "command").IsLoaded);

            // MarkOld clears IsNew, so the save command becomes the UPDATE. Its SET list skips the
            // key, and the key goes only into the WHERE clause as @ID, with the value 5 set here.
            folder.MarkOld();
            folder.SetColumnValue("ID", 5);
            Assert.EndsWith("[ExpDescription] = @ExpDescription WHERE [ID] = @ID", folder.GetUpdateCommand("tester").CommandSql);
            Assert.Equal(5, folder.GetSaveCommand().Parameters["@ID"]);
            Assert.Equal("SELECT * FROM [TblCusFolder] WHERE [ID] = @p0", folder.GetSelectCommand().CommandSql);
        }
        [Fact]
        public void ValuesMoveThroughXmlDataTableAndReader()
        {
            TblCusFolder folder = new TblCusFolder { FollowCode = "moved", Type = 3, RegDate = new DateTime(2026, 5, 6, 7, 8, 9), IsDone = true };
            // Null columns are left out of the XML, and every attribute comes back as text.
            // LoadValue converts each one by its column's DbType, so RegDate returns as a DateTime
            // and IsDone as a bool.
            TblCusFolder fromXml = (TblCusFolder)folder.NewFromXML(folder.ToXML());
            Assert.Equal(folder.RegDate, fromXml.RegDate);
            Assert.Equal(true, fromXml.IsDone);

            DataTable table = new DataTable();
            folder.CopyTo(table);
            // CopyTo first adds the missing columns and writes DBNull for every null value.
            Assert.Equal(DBNull.Value, table.Rows[0]["Description"]);
            TblCusFolder fromRow = new TblCusFolder();
            fromRow.CopyFrom(table.Rows[0]);
            Assert.Equal(3, fromRow.Type);

            TblCusFolder fromReader = new TblCusFolder();
            // LoadAndCloseReader reads only the first row and disposes the reader, so IsClosed is
            // true afterwards.
            IDataReader reader = table.CreateDataReader();
            fromReader.LoadAndCloseReader(reader);
            Assert.True(reader.IsClosed);
            Assert.Equal("moved", fromReader.FollowCode);
        }

        [Fact]
        public void ValidationReportsEachFaultyColumn()
        {
            // The length check applies only when MaxLength is above zero, so "long text" passes
            // here.
            TblCusFolder folder = new TblCusFolder { FollowCode = "long text" };
            folder.ValidateColumnSettings();
            Assert.False(folder.HasErrors());

            folder.SetColumnValue("Type", "three");
            folder.InvalidTypeExceptionMessage = "{0} is no {1}";
            // MaxLength belongs to the static schema that all folders share, so finally puts it
            // back. "three" fails conversion to Int32 and gives "Type is no Int32", and 9
            // characters against a limit of 4 gives the length message.
            TblCusFolder.FollowCodeColumn.MaxLength = 4;
            try
            {
                folder.ValidateColumnSettings();
            }
            finally
            {
                TblCusFolder.FollowCodeColumn.MaxLength = -1;
            }
            Assert.True(folder.HasErrors());
            Assert.Contains("Type is no Int32", folder.Inspect(false));
            Assert.Contains(String.Format(folder.LengthExceptionMessage, "FollowCode", 4), folder.Inspect(false));

            Aspnet_PersonalizationPerUser row = new Aspnet_PersonalizationPerUser();
            // LastUpdatedDate is null, and the column is neither nullable nor auto-incremented, so
            // the null message is recorded.
            row.ValidateColumnSettings();
            Assert.Contains(String.Format(row.NullExceptionMessage, "LastUpdatedDate"), row.Inspect(false));
        }

        /// <summary>
        /// This fakes a POST request whose body is URL-encoded form data, so that Request.Form
        /// parses the given string.
        /// </summary>
        private class PostRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;

            public PostRequest(string form) : base("/", AppDomain.CurrentDomain.BaseDirectory, "folder.aspx", "", new StringWriter())
            {
                body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return "POST";
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderContentType ? "application/x-www-form-urlencoded" : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }
        }

        private static TblCusFolder Posted(string form, bool validate)
        {
            // LoadFromPost reads HttpContext.Current, so the fake context is set first and cleared
            // in finally to keep it out of other tests.
            HttpContext.Current = new HttpContext(new PostRequest(form));
            try
            {
                TblCusFolder folder = new TblCusFolder { Description = "before" };
                folder.LoadFromPost(validate);
                return folder;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void LoadFromPostReadsTheForm()
        {
            // An empty form value is stored as null, replacing the "before" description.
            TblCusFolder folder = Posted("FollowCode=posted&Type=5&Description=", true);
            Assert.Equal("posted", folder.FollowCode);
            Assert.Equal(5, folder.Type);
            Assert.Null(folder.Description);
            Assert.False(folder.HasErrors());

            // Without validation the value "five" is stored silently. Only the validating call
            // records a type error.
            Assert.False(Posted("Type=five", false).HasErrors());
            Assert.True(Posted("Type=five", true).HasErrors());
        }

        [Fact]
        public void InspectShowsStateValuesAndLoadingHistory()
        {
            TblCusFolder folder = new TblCusFolder(SavedFolder("inspect").Id);
            folder.Description = "seen";
            // Loading left every setting clean, and then setting Description marks that one
            // setting dirty.
            Assert.Contains("IsNew=False, IsLoaded=True, IsDirty=True", folder.Inspect(false));
            Assert.Contains("Description = seen", folder.Inspect(false));
            // The history line comes from LoadByParam's text "by ID: n" and appears only when
            // loading history is included.
            Assert.DoesNotContain("Loaded by ID", folder.Inspect(false));
            Assert.Contains("Loaded by ID", folder.Inspect());

            folder.MarkClean();
            folder.MarkNew();
            Assert.False(folder.IsDirty);
            Assert.True(folder.IsNew);
        }

        [Fact]
        public void DatabaseDefaultsFillANewFolder()
        {
            // With this setting, filling defaults runs SELECT ((3)) and converts the result to the
            // column's Int32 type. The empty value restored afterwards makes ForceDefaults skip
            // the column for later folders.
            TblCusFolder.TypeColumn.DefaultSetting = "((3))";
            try
            {
                Assert.Equal(3, new TblCusFolder(true).Type);
            }
            finally
            {
                TblCusFolder.TypeColumn.DefaultSetting = "";
            }
        }
    }
}
