/*
 * One bit per service operation. Import operations use the low six bits (0x01 to 0x20) and
 * management operations use 0x40 to 0x4000, so any set of operations fits in one int. For example,
 * ImportUploadFile | ImportCancelUpload is 0x30.
 */
using System;

namespace EvneNo.Console.Services
{
    [Flags]
    public enum ServiceOperations
    {
        None = 0x00000000,
        //Importing
        ImportRegisterMatchDataFile = 0x00000001,
        ImportRegisterLogDataFile = 0x00000002,
        ImportRegisterFile = 0x00000004,
        ImportGetUploadInfo = 0x00000008,
        ImportUploadFile = 0x00000010,
        ImportCancelUpload = 0x00000020,
        
        //Management
        ManagementRequestGuid = 0x00000040,
        ManagementUpdateClientData = 0x00000080,
        ManagementGetClientState = 0x00000100,
        ManagementGetPolicies = 0x00000200,
        ManagementConfirmPolicies = 0x00000400,
        ManagementReportClientActivityState = 0x00000800,
        ManagementReportSearchProgress = 0x00001000,
        ManagementClientLog = 0x00002000,
        ManagementUpdateClientProfilePassword = 0x00004000
    }
}
