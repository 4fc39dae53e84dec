/*
 * Numeric error codes returned by the license service. Value 5 is unassigned, so the codes skip
 * from 4 to 6.
 */
namespace Silhouette.Licensing.DataTypes
{
	public enum LicenseRequestErrorCode
	{
		Ok = 0,
		OutsideLicensePeriod = 1,
		DeviceNotFound = 2,
		DatabaseError = 3,
		UnknownError = 4,
		ClientNotFound = 6,
		ClientCodeUsedTooManyTimes = 7,
		InvalidProductType = 8,
		InvalidDeviceId = 9,
		InvalidRequestFormat = 10
	};
}
