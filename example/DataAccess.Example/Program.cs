/*
 * Runs the folder, customer and expert records end to end against a fresh database. It deletes
 * DataAccess.db from the program's folder and runs Schema.sql through the DataAccess provider. It
 * then saves a customer and an expert, adds three folders through Insert and through Save, reloads
 * them by FollowCode and by ID, and updates one. Finally it prints that folder as XML and through
 * Inspect, queries the folders of Type 1 and filters that list in memory by customer. Each step
 * uses IDs that earlier saves produced, so the steps must run in this order.
 */
using System;
using System.Data;
using System.IO;
using SubSonic;

namespace DataAccess.Example
{
    class Program
    {
        static void Main()
        {
            string directory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete(Path.Combine(directory, "DataAccess.db"));
            // The whole schema script goes through one command on the connection string named
            // DataAccess. ExecuteScalar only runs it, and its result is discarded.
            DataService.GetInstance("DataAccess").ExecuteScalar(new QueryCommand(File.ReadAllText(Path.Combine(directory, "Schema.sql")), "DataAccess"));

            TblCustomer customer = new TblCustomer();
            customer.Save();
            TblExpert expert = new TblExpert();
            expert.Save();
            Console.WriteLine("Added customer {0} and expert {1}", customer.Id, expert.Id);

            TblCusFolder.Insert(customer.Id, 1, "F-1", new DateTime(2026, 12, 1), null, false, "Lawyer", "Contract review", expert.Id, null);
            TblCusFolder second = new TblCusFolder { CusId = customer.Id, Type = 2, FollowCode = "F-2", Description = "Tax return" };
            second.Save();
            // No CusId or ExpertId is set, so this folder has no customer or expert, and the
            // expert check printed later reports "none".
            TblCusFolder third = new TblCusFolder { Type = 1, FollowCode = "F-3", Description = "Lease" };
            third.Save();
            Console.WriteLine("Added folders F-1, F-2 and F-3 (ID {0})", third.Id);

            TblCusFolder byCode = new TblCusFolder("FollowCode", "F-1");
            Console.WriteLine("Loaded F-1 by FollowCode: ID {0}, {1}", byCode.Id, byCode.Description);
            Console.WriteLine("Loaded ID {0}: {1}", second.Id, new TblCusFolder(second.Id).Description);

            // Update writes every column from its arguments, and the tests show that a null there
            // clears the stored value. The customer, type, code and first date are therefore
            // passed again unchanged.
            TblCusFolder.Update(byCode.Id, customer.Id, 1, "F-1", new DateTime(2026, 12, 1), new DateTime(2026, 12, 9), true, "Lawyer", "Contract review", expert.Id, "Signed");
            TblCusFolder done = new TblCusFolder(byCode.Id);
            Console.WriteLine("Updated F-1: " + done.ToXML());
            Console.Write(done.Inspect());
            // The related records are looked up from the folder's CusId and ExpertId. Because F-3
            // never had an ExpertId, its TblExpert is null.
            Console.WriteLine("F-1's customer {0}, expert {1}; F-3's expert: {2}", done.TblCustomer.Id, done.TblExpert.Id, third.TblExpert == null ? "none" : "some");

            TblCusFolderCollection folders = new TblCusFolderCollection();
            // F-1 and F-3 have Type 1 and F-2 has Type 2, so two rows come back and the count
            // printed is 2. Each row is loaded again by its ID, which costs one extra SELECT per
            // row. The using block closes the reader.
            using (IDataReader reader = TblCusFolder.CreateQuery().WHERE("Type", 1).ExecuteReader())
            {
                while (reader.Read())
                    folders.Add(new TblCusFolder(reader["ID"]));
            }
            Console.WriteLine("Query Type = 1: {0} folders", folders.Count);
            // Filter trims the list in place. F-3 has no customer, so only F-1 remains and
            // folders[0] is F-1.
            folders.Where("CusId", customer.Id).Filter();
            Console.WriteLine("Filtered to customer {0}: {1}", customer.Id, folders[0].FollowCode);
        }
    }
}
