/*
 * Numeric result codes grouped by range: 10000s for xap and MDIL outcomes, 11001 for a product ID
 * error, 20000s for phone connection and registration, and 99998 and 99999 as fallbacks.
 */
namespace Microsoft.Phone.Tools
{
    public enum InfoData
    {
        /// <summary>
        /// Complete is the only success value in the 10000s block; every other member there reports
        /// a failure.
        /// </summary>
        Complete = 10000,
        XapFileNotFound = 10001,
        XapFileIsInvalid = 10002,
        /// <summary>
        /// The number in each member name is separate from its value: MDILGenerationFail_2001
        /// equals 10003, not 2001.
        /// </summary>
        MDILGenerationFail_2001 = 10003,
        MDILGenerationFail_2002 = 10004,
        MDILGenerationFail_9999 = 10005,
        MDILGenerationFail_1006 = 10006,
        MDILGenerationFail_1300 = 10007,
        MDILGenerationFail_RepairVS = 10008,        // Repair visual studio
        InvalidTargetDeviceIndex = 10009,
        InvalidTargetDevice = 10010,
        SpecifiedXapFileNotFound = 10011,
        MDILDeploymentFailure = 10012,
        XapNotSupportedOnDevice = 10013,
        
        PidError = 11001,

        /// <summary>
        /// The 20000s also hold success results, such as RegisterPhone8Succeed = 20010, so a code
        /// in this range is not by itself an error.
        /// </summary>
        CannotConnectToPhone = 20001,
        PhonePinLocked = 20002,
        UnexpectedError = 20003,
        Phone8Unregistered = 20004,
        Phone7Unregistered = 20005,
        Phone8AlreadyRegistered = 20006,
        Phone7AlreadyRegistered = 20007,
        LiveIDAuthenticationFail = 20008,
        GetAuthTokenFail = 20009,
        RegisterPhone8Succeed = 20010,
        RegisterPhone7Succeed = 20011,
        UnregisterPhone8Succeed = 20012,
        UnregisterPhone7Succeed = 20013,
        ConnectToPortalFailed = 20014,
        LiveIDAuthenticationFailNotAssocatedWithCompany = 20015,
        FriendlyNameMalformed = 20016,
        FriendlyNameTooShort = 20017,
        DeviceAlreadyExistsWithFriendlyName = 20018,
        DeviceAlreadyExistsWithFriendlyName7 = 20019,
        TooManyRegisteredDevices = 20020,
        CompanyNotCertified = 20021,
        MultipleDeviceConnected = 20022,
        WinPhone8ConfigError = 20023,
        PhoneUnregistered = 20024,
        AppMax = 20025,

        KeyError = 99998,
        OtherError = 99999
    }
}
