/*
 * Compares endpoint counts from the database with the seat limits of the loaded license and turns
 * the outcome into report rows and console notifications. GetCurrentData loads the license and
 * three counts inside one transaction. The validity properties then combine those counts with the
 * Servers, Desktops and Devices limits, where the Devices value decides whether a zero limit means
 * none allowed or no limit. GetReportingData and GetNotifications both read AreCountsValid, and
 * GetNotifications also checks the days left until maintenance expiration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using EvneNo.Console.Data;
using EvneNo.Console.Endpoints;
using EvneNo.Console.Security;
using EvneNo.Data;
using EvneNo.Data.SqlBuilder;


namespace EvneNo.Console.Licensing
{
    [DataContract(Namespace = "http://www.evneno.com")]
    [GenerateTypeScript("LicenseClassesAuto", "Admin\\License")]
    public class LicenseInfo
    {
        [DataMember]
        public License License { get; set; }
        [DataMember]
        public int Servers { get; set; }
        [DataMember]
        public int Desktops { get; set; }
        [DataMember]
        public int TotalEndpoints { get; set; }
        public int OtherEndpoints
        {
            // Derived rather than stored: with 40 total, 10 servers and 20 desktops it reports 10.
            get { return TotalEndpoints - Servers - Desktops; }
        }
        public bool AreCountsValid
        {
            // && binds tighter than ||, so counts are valid whenever there is no license,
            // ShowWarning is off or Employees is 0; otherwise the total, server and desktop checks
            // must all pass.
            get { return !(this.License != null && this.License.ShowWarning && this.License.Employees != 0) || AreTotalEndpointsValid && AreServersValid && AreDesktopsValid; }
        }
        public bool AreServersValid
        {
            get { return VerifyQuantity(this.Servers, this.License.Servers, this.License.Desktops); }
        }
        public bool AreDesktopsValid
        {
            get { return VerifyQuantity(this.Desktops, this.License.Desktops, this.License.Servers); }
        }
        public bool AreTotalEndpointsValid
        {
            get
            {
                // The total is checked only when the Servers and Desktops limits are both zero or
                // more and Devices is set; in every other case it passes.
                if (LimitHasValue(License.Servers) && LimitHasValue(License.Desktops) && this.License.Devices != null)
                {
                    if (this.License.Devices == 0)
                    {
                        if (this.License.Servers > 0 || this.License.Desktops > 0)
                        {
                            // NOTE: Hardware license for Servers/Desktops with 0 Devices.
                            // We should allow to create any objects and every other object besides paired with Device type should be considered as "Other Endpoints".
                            return true;
                        }

                        return this.TotalEndpoints == 0;
                    }

                    // Example: limits of 10 servers, 20 desktops and 5 devices allow 35, so 36
                    // endpoints fail.
                    return this.TotalEndpoints <= (this.License.Servers + this.License.Desktops + this.License.Devices);
                }
                
                return true;
            }
        }

        private static bool LimitHasValue(int? limit, bool zeroIsValue = true)
        {
            // A null limit never counts as a value; with zeroIsValue false a limit of 0 also
            // counts as no limit, so the check it guards passes.
            return limit != null && ((zeroIsValue && limit >= 0) || (!zeroIsValue && limit > 0));
        }

        private bool VerifyQuantity(int actual, int? limit, int? otherLimit)
        {
            bool zeroIsValue;
            // A positive Devices limit makes a zero server or desktop limit unlimited, while a
            // zero, negative or missing Devices limit makes zero a real limit. Example: Devices 0,
            // Servers 0 and Desktops 0 passes any count, but Devices null with Servers 0 fails as
            // soon as one server exists.
            if (License.Devices != null)
            {
                if (License.Devices > 0)
                {
                    zeroIsValue = false;
                }
                else if (License.Devices == 0)
                {
                    if (limit == 0 && otherLimit == 0)
                    {
                        return true;
                    }

                    zeroIsValue = true;
                }
                else
                {
                    zeroIsValue = true;
                }
            }
            else
            {
                zeroIsValue = true;
            }
            return !LimitHasValue(limit, zeroIsValue) || limit.Value >= actual;
        }
        public List<LicenseValidatingInfo> GetReportingData()
        {
            // Each row falls back to its own check only when the overall check failed, so with
            // valid counts every row is marked valid; Other Endpoints is always marked valid.
            bool isCommonCountValid = this.AreCountsValid;
            var res = new List<LicenseValidatingInfo>();
            res.Add(new LicenseValidatingInfo("Servers", this.Servers, isCommonCountValid || this.AreServersValid));
            res.Add(new LicenseValidatingInfo("Desktops", this.Desktops, isCommonCountValid || this.AreDesktopsValid));
            res.Add(new LicenseValidatingInfo("Other Endpoints", this.OtherEndpoints));
            res.Add(new LicenseValidatingInfo("Total Endpoints", this.TotalEndpoints, isCommonCountValid || this.AreTotalEndpointsValid));
            return res;
        }
        public static LicenseInfo GetCurrentData()
        {
            using (var db = DbHelper.Create())
            {
                // The license and all three counts are read in one ReadCommitted transaction,
                // committed after the last count.
                db.BeginTransaction(IsolationLevel.ReadCommitted, false);
                var result = new LicenseInfo()
                {
                    License = LicenseHandler.LoadLicense(db),
                    Servers = GetEndpointsCount(db, PlatformType.Server),
                    Desktops = GetEndpointsCount(db, PlatformType.Desktop)
                };
                result.TotalEndpoints = GetEndpointsCount(db, null);

                db.CommitTransaction(true);
                return result;
            }
        }
        private static int GetEndpointsCount(IDb db, PlatformType? platformType)
        {
            var clause = new SqlSelect(DbSchema.Endpoints);
            clause.Fields.Add(new SqlAggregateField("*", SqlAggregationType.Count));
            if (platformType != null)
            {
                clause.Where.Add(DbSchema.Endpoints.PlatformType, SqlComparisonOperator.Equal, (int)platformType.Value);
            }
            else
            {
                clause.Where.Aggregate = SqlLogicalOperator.And;
                clause.Where.Add(DbSchema.Endpoints.RegisteredId, SqlComparisonOperator.IsNotNull);
                // Without a platform filter, only endpoints are counted whose RegisteredId is not
                // null and whose Type, combined with EndpointType.Virtual through GetBinaryAnd, is
                // not 0; the server and desktop counts have no such filter.
                clause.Where.Add(SqlCondition.GetBinaryAnd(DbSchema.Endpoints.Type, (int)EndpointType.Virtual), SqlComparisonOperator.NotEqual, 0);
            }
            return db.ExecuteIntScalar(clause);    
        }
        public List<ConsoleNotification> GetNotifications()
        {
            var license = this.License;
            // Null, not an empty list, is returned when there is no license or ShowWarning is off,
            // so callers must handle both results.
            if (license == null || !license.ShowWarning)
            {
                return null;
            }
            var result = new List<ConsoleNotification>();
            if (!this.AreCountsValid)
            {
                result.Add(new ConsoleNotification("Possible license violation", "You may have exceeded the number of licensed seats. Please review the License Statistics under Admin->License.", false));                
            }
            if (!license.MaintenanceExpiration.HasValue)
            {
                return result;
            }
            
            // Both sides are whole dates, so the difference is a whole number of days: expiring
            // today gives 0 and an expired notice, 30 days ahead gives a warning, and 31 gives
            // nothing.
            int maintenanceDaysRemaining = (int)(license.MaintenanceExpiration.Value.Date - DateTime.Today).TotalDays;
            if (maintenanceDaysRemaining <= 0)
            {
                result.Add(new ConsoleNotification("Maintenance expiration notification", string.Format(CultureInfo.InvariantCulture, "Your maintenance expired on {0:MMM dd, yyyy}.", license.MaintenanceExpiration.Value), true));
            }
            else if (maintenanceDaysRemaining <= 30)
            {
                result.Add(new ConsoleNotification("Maintenance expiration warning", string.Format(CultureInfo.InvariantCulture, "Your maintenance is scheduled to expire on {0:MMM dd, yyyy}.", license.MaintenanceExpiration.Value), false));
            }

            return result;
        }
    }
    /// <summary>
    /// A name and count row for the license report that also carries whether the count is within
    /// the license.
    /// </summary>
    public class LicenseValidatingInfo : NameIntValuePair
    {
        public LicenseValidatingInfo(string name, int value, bool isValid = true) : base(name, value)
        {
            this.IsValid = isValid;
        }
        public bool IsValid { get; set; }
    }
}
