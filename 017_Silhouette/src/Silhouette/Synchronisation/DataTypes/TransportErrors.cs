/*
 * Defines the numeric error codes used by sync replies, an exception that carries one of them
 * alongside its message, and a lookup from code to user-facing text.
 */
using System;
using System.Xml.Serialization;

namespace Silhouette.Synchronisation.DataTypes
{
	/// <summary>
	/// Callers can branch on ErrorCode instead of parsing the message text.
	/// </summary>
	public class TransportException : Exception
	{
		private TransportErrors.ErrorCode errorCode;

		public TransportException(string message, TransportErrors.ErrorCode errorCode)
			: base(message)
		{
			this.errorCode = errorCode;
		}

		public TransportErrors.ErrorCode ErrorCode
		{
			get { return errorCode; }
		}
	}

	public class TransportErrors
	{
		public enum ErrorCode
		{
			Ok,
			IncorrectLogin,
			DatabaseUnreachable,
			ErrorMergingSDF,
			ErrorCreatingSDF,
			SilhouetteCentralUnlicensed,
			DatabaseCorrupt,
			UnknownError,
			InsufficientPriviledges,
			AccountDisabled,
			AccountDoesNotHaveSyncPermissions,
			AccountLocked,

			// Names the sync client reads: the same codes as above, and the newer codes at the end.
			Success = Ok,
			/// <summary>
			/// Each alias shares the numeric value of the older name it is set to, so the two names
			/// compare equal and switch cases on the older names also catch the aliases.
			/// </summary>
			AuthenticationFailed = IncorrectLogin,
			DatabaseUnavailable = DatabaseUnreachable,
			LicensingFailure = SilhouetteCentralUnlicensed,
			UserDisabled = AccountDisabled,
			SynchronizationNotSupported = AccountDoesNotHaveSyncPermissions,
			UserLockedOutException = AccountLocked,
			/// <summary>
			/// AccountLocked is 11, so pinning this to 12 keeps the numbering running on:
			/// ConcurrencyException is 13, CentralFailure 14, UserDoesNotHaveClinicAccess 15 and
			/// IncompatiblePatientsDetected 16.
			/// </summary>
			InvalidRequest = 12,
			ConcurrencyException,
			CentralFailure,
			UserDoesNotHaveClinicAccess,
			IncompatiblePatientsDetected
		};

		/// <summary>
		/// Codes with no case of their own fall to default and return an empty string, the same as
		/// Ok. These include DatabaseCorrupt, UnknownError and every code from 12 up. Aliases match
		/// through their shared values: AuthenticationFailed, for example, gives the IncorrectLogin
		/// text.
		/// </summary>
		public static string GetErrorMessage(ErrorCode code)
		{
			switch (code)
			{
				case ErrorCode.Ok:
					return String.Empty;
				case ErrorCode.IncorrectLogin:
					return "Password or Log On incorrect";
				case ErrorCode.DatabaseUnreachable:
					return "Cannot reach database";
				case ErrorCode.ErrorMergingSDF:
					return "Unable to merge SDF";
				case ErrorCode.ErrorCreatingSDF:
					return "Unable to create SDF";
				case ErrorCode.SilhouetteCentralUnlicensed:
					return "Unable to synchronize; SilhouetteCentral is not licensed.";
				case ErrorCode.InsufficientPriviledges:
					return "Account does not have permission to log on to the device";
				case ErrorCode.AccountDisabled:
					return "The user account has been disabled";
				case ErrorCode.AccountDoesNotHaveSyncPermissions:
					return "The user account does not have permission to syncronize";
				case ErrorCode.AccountLocked:
					return "The user account has been locked";
				default:
					return String.Empty;
			}
		}
	}
}
