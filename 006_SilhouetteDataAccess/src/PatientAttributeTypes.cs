/*
 * Maps patient attribute-type keys to columns of the patient table. The dictionary pairs each key
 * with a column name, and PatientFieldAttributeKeys is built from the dictionary's keys, so a key
 * counts as a patient-table attribute exactly when it has a column. Callers check
 * IsPatientTableAttribute before asking for a column name, because the lookup does not guard
 * missing keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Silhouette.DataAccess
{
  /// <summary>
  /// This class relates to PatientDataAccess, specifically the mapping of
  /// AttributeTypes to fields on a Patient object
  /// </summary>
  public static class PatientAttributeTypes
  {

    public static bool IsPatientTableAttribute(Guid attributeTypeKey)
    {
      // True only for keys present in the column dictionary; Gender, for example, is declared here
      // but has no column and returns false.
      return PatientFieldAttributeKeys.Contains(attributeTypeKey);
    }

    public static string GetColumnNameForAttributeTypeKey(Guid attributeTypeKey)
    {
      // Throws KeyNotFoundException for a key without a column, so call IsPatientTableAttribute
      // first.
      return PatientAttributeToFieldDictionary[attributeTypeKey];
    }

    // WATCH OUT: There is more than one copy of this file in this solution !
    // Do not add keys on this list without updating the rest of the solution
    public static readonly Guid PatientId = new Guid("0A2C24C3-2D4B-412E-AB9A-60428E6F8FFF");
    /// <summary>
    /// These keys are declared above the dictionary that uses them; static initializers run top to
    /// bottom, so moving the dictionary above them would store empty Guids.
    /// </summary>
    public static readonly Guid Unit = new Guid("7996E6FC-CB07-4472-999D-A02979EC3BE2");
    public static readonly Guid FirstName = new Guid("0B532097-80AC-4918-BDAB-B40F51B16188");
    public static readonly Guid LastName = new Guid("3D0AEF97-E856-47C4-A733-BA88E4DCDDAB");
    public static readonly Guid MiddleName = new Guid("5EEB1366-52A0-41A6-9BFB-555D560D9844");
    public static readonly Guid DateOfBirth = new Guid("602CD327-38B9-4B37-BC67-10D2AC8046EA");
    public static readonly Guid Gender = new Guid("24166B5D-7130-4439-A8DE-BAFAAF31EE39");

    /// <summary>
    /// Address keys, each mapped to an address-prefixed column.
    /// </summary>
    public static readonly Guid State = new Guid("EFF5DF6F-E469-4F6C-AE6E-566217C850DE");
    public static readonly Guid Street = new Guid("5B12B58F-3FAE-4A86-99A9-7E380850C155");
    public static readonly Guid City = new Guid("20B81185-B21C-4131-B511-C864404B1F7B");
    public static readonly Guid Country = new Guid("AF4CF6EA-4FFF-4B23-9B8D-D453EC66397B");
    public static readonly Guid Suburb = new Guid("3BF96B00-3DED-4280-976E-F055863DCF61");
    public static readonly Guid PostCode = new Guid("71DB4E37-9A55-48C8-A465-F8F8B745300A");

    /// <summary>
    /// Phone keys, each mapped to a column of the same name.
    /// </summary>
    public static readonly Guid WorkPhone = new Guid("ECFB8100-63B5-4507-86A9-031506619CFC");
    public static readonly Guid HomePhone = new Guid("1A5CD84F-DAB5-48C9-88C7-10C5C505CA2D");
    public static readonly Guid MobilePhone = new Guid("D4DD281F-6875-4EE7-81BA-B4B0F764CF38");

    // The dictionary associating attribute keys to SQL column names
    private static readonly Dictionary<Guid, string> PatientAttributeToFieldDictionary = new Dictionary<Guid, string>()
    {
      {PatientId, "domainId"},
      {Unit, "unitFk"},
      {FirstName, "firstName"},
      {LastName, "lastName"},
      {MiddleName, "middleName"},
      {HomePhone, "homePhone"},
      {MobilePhone, "mobilePhone"},
      {WorkPhone, "workPhone"},
      {DateOfBirth, "dateOfBirth"},
      {State, "addressState"},
      {Street, "addressStreet"},
      {City, "addressCity"},
      {Country, "addressCountry"},
      {Suburb, "addressSuburb"},
      {PostCode, "addressPostcode"}
    };

    /// <summary>
    /// Must stay below the dictionary: declared above it, the dictionary would still be null here
    /// and type initialization would throw.
    /// </summary>
    public readonly static HashSet<Guid> PatientFieldAttributeKeys = new HashSet<Guid>(
      PatientAttributeToFieldDictionary.Keys.ToList()
      );
  }
}
