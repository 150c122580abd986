using System;
using System.Linq;
using GARDANIXDataBusiness;
using GARDANIXDataStructure;
using KICXMLReader.ExPortXML;

namespace MigrationData.Migration
{
    /// <summary>Stores imported profiles and VP data in the KICHUB database.</summary>
    public class MigrateManager
    {
        private static readonly object importLock = new object();

        /// <summary>
        /// Stores a profile and its header under productName; its oven is created when it is new (OvenCreatedResult 1).
        /// A profile already stored (same product, oven, name and start time) is replaced when allowOverride is set,
        /// otherwise it is left as it is.
        /// </summary>
        public InsertdbReturnValue MigrateProfileFromMainProfileInterface(MainProfileInterface px, UserInformation user, ComputerInfor computer, string productName,
            string hashFile, int laneID, bool allowOverride)
        {
            var result = new InsertdbReturnValue { StartTime = px.profileStartTime, OvenIDForDisplay = px.ovenName };
            var profileXml = new ExPortXMLFile().GetElementForProfile(px).ToString();
            var processWindowName = px.processWindowSpecs == null ? null : px.processWindowSpecs.processSpecName;
            lock (importLock)
            {
                using (var db = new KICHUBDbContext())
                using (var transaction = db.Database.BeginTransaction())
                {
                    var ovenID = db.Database.SqlQuery<string>("SELECT OvenID FROM Oven WHERE OvenName = @p0", px.ovenName).FirstOrDefault();
                    if (ovenID == null)
                    {
                        ovenID = Guid.NewGuid().ToString();
                        db.Database.ExecuteSqlCommand("INSERT INTO Oven (OvenID, OvenName, CreatedDate) VALUES (@p0, @p1, @p2)", ovenID, px.ovenName, DateTime.Now);
                        result.OvenCreatedResult = 1;
                    }

                    var existingID = db.Database.SqlQuery<string>("SELECT ProfileID FROM ProfileHeader WHERE OvenID = @p0 AND ProductName IS @p1 AND ProfileName IS @p2 AND StartTime = @p3",
                        ovenID, productName, px.profileName, px.profileStartTime).FirstOrDefault();
                    if (existingID != null)
                    {
                        result.IsDuplicatedProfile = true;
                        result.ProfileHeaderId = Guid.Parse(existingID);
                        if (allowOverride)
                        {
                            db.Database.ExecuteSqlCommand("UPDATE ProfileHeader SET ProcessWindowName = @p0, ProfileDescription = @p1, ComputerID = @p2, HighestPWI = @p3, LastModified = @p4 WHERE ProfileID = @p5",
                                processWindowName, px.profileDescription, computer.ComputerID, px.highestPWI, px.lastModified, existingID);
                            db.Database.ExecuteSqlCommand("UPDATE ProfileData SET ProfileXML = @p0 WHERE ProfileID = @p1", profileXml, existingID);
                            result.IsOverride = true;
                        }
                        else
                        {
                            result.IsDuplicatedNotUpdate = true;
                        }
                    }
                    else
                    {
                        result.ProfileHeaderId = Guid.NewGuid();
                        db.Database.ExecuteSqlCommand("INSERT INTO ProfileHeader (ProfileID, OvenID, ProductName, ProfileName, ProcessWindowName, ProfileDescription, ComputerID, HighestPWI, StartTime, LastModified) " +
                            "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9)",
                            result.ProfileHeaderId.ToString(), ovenID, productName, px.profileName, processWindowName, px.profileDescription, computer.ComputerID, px.highestPWI, px.profileStartTime, px.lastModified);
                        db.Database.ExecuteSqlCommand("INSERT INTO ProfileData (ProfileID, ProfileXML) VALUES (@p0, @p1)", result.ProfileHeaderId.ToString(), profileXml);
                    }
                    transaction.Commit();
                }
            }
            return result;
        }
    }
}
