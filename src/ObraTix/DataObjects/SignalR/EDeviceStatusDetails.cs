using System;
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Values are spaced out, mostly in steps of 10, so new details can sit between existing ones
    /// without renumbering. RemoveInProgress = 55 and RemoveNotStarted = 114 show this is already
    /// done. Ok is set far away at 999 so it stays above every problem detail. Keep any new value
    /// unique and below 999, and don't renumber existing members, since the numbers are what is
    /// stored and sent.
    /// </summary>
    public enum EDeviceStatusDetails
    {
        /// <summary>
        /// unknown device status
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// duplicated
        /// </summary>
        Duplicated = 10,

        /// <summary>
        /// no Licence Attached
        /// </summary>
        NoLicenceAttached = 20,

        /// <summary>
        /// Licence Expired
        /// </summary>
        LicenceExpired = 30,

        /// <summary>
        /// Backup In Progress
        /// </summary>
        BackupInProgress = 40,

        /// <summary>
        /// Restore In Progress
        /// </summary>
        RestoreInProgress = 50,

        /// <summary>
        /// Remove In Progress
        /// </summary>
        RemoveInProgress = 55,

        /// <summary>
        /// Task In Progress Warning/Error
        /// </summary>
        TaskInProgress = 60,

        /// <summary>
        /// Backup Ended Warning/Error
        /// </summary>
        BackupEndedWithError = 70,

        /// <summary>
        /// Restore Ended Warning/Error
        /// </summary>
        RestoreEndedWithError = 80,

        /// <summary>
        /// Task Ended Warning/Error
        /// </summary>
        TaskEndedWithError = 90,

        /// <summary>
        /// Remove Ended Warning/Error
        /// </summary>
        RemoveEndedWithError = 95,

        /// <summary>
        /// Backup Not Started
        /// </summary>
        BackupNotStarted = 100,

        /// <summary>
        /// Restore Not Started
        /// </summary>
        RestoreNotStarted = 110,

        /// <summary>
        /// Remove Not Started
        /// </summary>
        RemoveNotStarted = 114,

        /// <summary>
        /// Task Not Started
        /// </summary>
        TaskNotStarted = 118,

        /// <summary>
        /// Backup Ended Warning
        /// </summary>
        BackupEndedWithWarnings = 120,

        /// <summary>
        /// Restore Ended Warning/Error
        /// </summary>
        RestoreEndedWithWarnings = 130,

        /// <summary>
        /// Remove Ended Warning/Error
        /// </summary>
        RemoveEndedWithWarnings = 135,

        /// <summary>
        /// Task Ended Warning
        /// </summary>
        TaskEndedWithWarnings = 140,

        /// <summary>
        /// not Protected
        /// </summary>
        NotProtected = 150,

        /// <summary>
        /// device is updating
        /// </summary>
        DeviceUpdating = 160,

        /// <summary>
        /// device is OK
        /// </summary>
        Ok = 999,
    }
}
