/*
 * Holds one password-history row on RowDataBase: a staff user key, password and salt bytes, a
 * last-used time and a version number. The class has no isDeleted flag, so the constructors set
 * only id, modSyncState and serverChangeDate. Equals and GetHashCode both use id, staffUserFk, the
 * two byte arrays by content, lastUsed and passwordVersion, and they leave modSyncState and
 * serverChangeDate out.
 */
using System;
using System.Data.Common;
using System.Text;
using NodaTime;
using System.Linq;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.RowClasses
{
  public class PasswordHistory_rowdata : RowDataBase
  {
    /// <summary>
    /// A new row gets a random id, a modSyncState of 2 and Instant.MinValue. Both byte arrays start
    /// null and lastUsed starts at DateTime.MinValue.
    /// </summary>
    public PasswordHistory_rowdata() : this (Guid.NewGuid(), 2, Instant.MinValue)
    {
    }

    public PasswordHistory_rowdata(Guid id, int modSyncState, Instant serverChangeDate) 
    {
      this.id = id;
      this.modSyncState = modSyncState;
      this.serverChangeDate = serverChangeDate;
    }

    public override string ToString()
    {
      StringBuilder str = new StringBuilder();      
      str.Append(" id:").Append(id.ToString());
      str.Append(" staffUserFk:").Append(staffUserFk.ToString());
      // password and passwordSalt print the byte[] type name, not their bytes, and a null array
      // prints nothing after its label.
      str.Append(" password:").Append(password?.ToString());
      str.Append(" lastUsed:").Append(lastUsed.ToString());
      str.Append(" modSyncState:").Append(modSyncState.ToString());
      str.Append(" serverChangeDate:").Append(serverChangeDate.ToString());
      str.Append(" passwordSalt:").Append(passwordSalt?.ToString());
      str.Append(" passwordVersion:").Append(passwordVersion.ToString());
      return str.ToString();
    }

    /// <summary>
    /// Both copy modes share the password and passwordSalt arrays with the source, so clearing
    /// bytes in either row clears them in the other.
    /// </summary>
    public PasswordHistory_rowdata Clone(bool shallow)
    {
      if (shallow)
      {
        return (PasswordHistory_rowdata) this.MemberwiseClone();
      }
      PasswordHistory_rowdata newObject = new PasswordHistory_rowdata();
      newObject.id = this.id;
      newObject.staffUserFk = this.staffUserFk;
      newObject.password = this.password;
      newObject.lastUsed = this.lastUsed;
      newObject.modSyncState = this.modSyncState;
      newObject.serverChangeDate = this.serverChangeDate;
      newObject.passwordSalt = this.passwordSalt;
      newObject.passwordVersion = this.passwordVersion;
return newObject;
    }

    public override bool Equals(Object obj)
    {
      PasswordHistory_rowdata theObj = obj as PasswordHistory_rowdata;

      if (theObj != null)
      {
        if (!id.Equals(theObj.id)) { return false; }
        if (!staffUserFk.Equals(theObj.staffUserFk)) { return false; }
        // Compares byte for byte once both arrays are set. A null on only one side fails, and so
        // does null against an empty array.
        if ((password == null) != (theObj.password == null) ||
            ((password != null && theObj.password != null) &&
             !password.SequenceEqual(theObj.password))) { return false;  }
        if (!lastUsed.Equals(theObj.lastUsed)) { return false; }
        if ((passwordSalt == null) != (theObj.passwordSalt == null) ||
            ((passwordSalt != null && theObj.passwordSalt != null) &&
             !passwordSalt.SequenceEqual(theObj.passwordSalt))) { return false;  }
        if (!passwordVersion.Equals(theObj.passwordVersion)) { return false; }

        return true;
      }
      else
      {
        return base.Equals(obj);
      }
    }

    public override int GetHashCode()
    {
      int   hash = 0;
      hash ^= id.GetHashCode();
      hash ^= staffUserFk.GetHashCode();
      // The fold starts from 17, so an empty array adds 17 while a null one adds nothing, in line
      // with Equals.
      if (password != null) hash ^= password.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      hash ^= lastUsed.GetHashCode();
      if (passwordSalt != null) hash ^= passwordSalt.Aggregate(17, (h, b) => unchecked(h * 31 + b));
      hash ^= passwordVersion.GetHashCode();

      return hash;
    }

    public Guid id { get; set; }
    public Guid staffUserFk { get; set; }
    public byte[] password { get; set; }
    public DateTime lastUsed { get; set; }
    public int modSyncState { get; set; }
    public Instant serverChangeDate { get; set; }
    public byte[] passwordSalt { get; set; }
    public int passwordVersion { get; set; }
  }

}
