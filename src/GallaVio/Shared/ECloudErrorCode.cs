/*
 * Cloud error codes grouped by numeric range: general failures below 1000; authentication, account
 * and licence package errors in the 1000s; licences 1050 to 1074; logs 1090 to 1099; validation
 * 1100 to 1199; request validation 2000 to 2009; telemetry 3000 to 3099; and mobile 4000 to 4099.
 * Every member has an explicit number, so existing codes stay fixed when members are added or
 * reordered.
 */
namespace GallaVio.Shared
{
    public enum ECloudErrorCode
    {
        Unknown = 0,
        Unspecific = 1,
        CommunicationError = 2,
        HttpError = 3,
        InvalidResponse = 4,
        FileLoadingError = 5,

        #region Authentication Error - 1000

        AuthenticationWrongCredentials = 1000,
        AuthenticationAccountLockedOut = 1001,
        AuthenticationTwoFactorRequired = 1002,
        AuthenticationEmailNotConfirmed = 1003,
        AuthenticationPhoneNotConfirmed = 1004,
        AuthenticationInvalidRefreshToken = 1005,

        #endregion

        #region User error

        /// <summary>
        /// Account codes continue at 1006 right after authentication, and 1009 to 1012 are left
        /// unassigned.
        /// </summary>
        AccountNotFound = 1006,
        AccountNotCreated = 1007,
        AccountRolesNotAdded = 1008,
        CannotSendActivationMail = 1013,

        #endregion

        #region LicencePackage error

        /// <summary>
        /// NotValidYet, Expired and Blocked match ELicencePackageStatus members only by name, at
        /// 1021 to 1023 here against 2 to 4 there, so converting between the two needs an explicit
        /// map.
        /// </summary>
        LicencePackageNotFound = 1020,
        LicencePackageIsNotValidYet = 1021,
        LicencePackageIsExpired = 1022,
        LicencePackageIsBlocked = 1023,
        LicencePackageAlreadyAttachedToSelectedInfrastructure = 1024,
        LicencePackageAlreadyAttachedToAnotherInfrastructure = 1025,
        LicencePackageActivationLimitExceeded = 1026,
        LicencePackageIsNotAttached = 1027,
        LicencePackageFeatureNotFound = 1028,
        SelectedInfrastructureHasAttachedLicencePackages = 1029,

        #endregion

        #region Licences Error - 1050 - 1074

        LicenceNotFound = 1050,
        LicenceFeatureNotFound = 1051,

        #endregion

        #region Logs error - 1090 - 1099

        UserLogUploadFailed = 1090,
        UploadInvalidHeader = 1091,
        UploadInvalidExtension = 1092,

        #endregion

        #region Validation error - 1100 - 1199

        InvalidEmailFormat = 1100,
        InvalidLicenceQuantity = 1101,
        LicenceIdInvalidFormat = 1102,
        /// <summary>
        /// New validation codes must stay within 1100 to 1199 to keep this block apart from request
        /// validation at 2000.
        /// </summary>
        InvalidLicenceKey = 1103,


        #endregion

        #region Request validation error - 2000 - 2009

        AccountIdNotFound = 2000,
        AccountEmailNotFound = 2001,
        UnknownGitDriver = 2002,
        UnknownAuthenticationType = 2003,

        #endregion

        #region Telemetry error - 3000 - 3099

        UnknownTelemetryValue = 3000,
        CannotGetDatabase = 3001,
        CannotCreateDatabase = 3002,
        CannotInsertData = 3003,

        #endregion

        #region Mobile - 4000 - 4099

        MobileDeviceSlotsLimitReached = 4000,
        #endregion

    }
}
