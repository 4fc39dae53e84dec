/*
 * Defines in-memory row records for assessment actions, their email outputs and unit links,
 * signatures, assessment types and type versions, plus a helper that turns stored attribute values
 * into display text. Every row class follows one pattern. A default constructor fills a fresh id
 * and fixed sync defaults, ToString dumps the columns, and Clone copies either memberwise or
 * property by property. Equals and GetHashCode are built over the same subset of columns. Equality
 * and hashing leave out serverChangeDate and modSyncState, so rows that differ only in that
 * bookkeeping compare equal. AttributeTypeUtils picks a formatting branch from the attribute
 * type's dataType and falls back to the raw string whenever formatting throws.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;
using Silhouette.Processing;
using Silhouette.Security.Cryptography;
using NodaTime;

namespace Silhouette.DataAccess.Domain.RowClasses {
	/// <summary>
	/// Row for an email output of an assessment action; assessmentActionFk always holds a link,
	/// while attachReport and emailTemplateFileFk may be null and are compared with that in mind.
	/// </summary>
	public class AssessmentActionOutputEmail_rowdata : RowDataBase {
		public System.Guid id { get; set; }
		public bool isDeleted { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public int modSyncState { get; set; }
		public System.Guid assessmentActionFk { get; set; }
		public bool? attachReport { get; set; }
		public System.Guid? emailTemplateFileFk { get; set; }
		/// <summary>
		/// The parameterless constructor chains to the three-argument one with a newly generated
		/// Guid, a modSyncState of 2 and Instant.MinValue, so each row built this way gets its own
		/// id and starts with isDeleted false; rows loaded from storage need the three-argument
		/// form to keep their stored id.
		/// </summary>
		public AssessmentActionOutputEmail_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentActionOutputEmail_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		/// <summary>
		/// Each value is prefixed with a space and its column name; an unset nullable prints as an
		/// empty string, so attachReport null gives " attachReport:" with nothing after it.
		/// </summary>
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buf.Append(" assessmentActionFk:").Append(this.assessmentActionFk.ToString());
			buf.Append(" attachReport:").Append(this.attachReport.ToString());
			buf.Append(" emailTemplateFileFk:").Append(this.emailTemplateFileFk.ToString());
			return buf.ToString();
		}
		/// <summary>
		/// With shallow true, MemberwiseClone copies every field, including any held by
		/// RowDataBase. Otherwise a new row is built through the default constructor, whose fresh
		/// Guid is then overwritten by the copied id; only the properties listed here are carried
		/// over, so base-class state keeps whatever that constructor gives. All columns are value
		/// types or immutable strings, so both paths give the same column values.
		/// </summary>
		public AssessmentActionOutputEmail_rowdata Clone(bool shallow) {
			if (shallow) return (AssessmentActionOutputEmail_rowdata)this.MemberwiseClone();
			var clone = new AssessmentActionOutputEmail_rowdata();
			clone.id = this.id;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			clone.assessmentActionFk = this.assessmentActionFk;
			clone.attachReport = this.attachReport;
			clone.emailTemplateFileFk = this.emailTemplateFileFk;
			return clone;
		}
		/// <summary>
		/// Compares id, isDeleted and the foreign keys but not serverChangeDate or modSyncState.
		/// Nullable columns match when both are unset or both hold equal values; one unset and one
		/// set counts as different. An object that is not this row type is handed to the base class
		/// comparison.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as AssessmentActionOutputEmail_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				if (!((object)this.assessmentActionFk).Equals(other.assessmentActionFk)) {
					return false;
				}
				// The HasValue check runs first, so the value comparison is reached only when both
				// sides are set.
				if (this.attachReport.HasValue != other.attachReport.HasValue || (this.attachReport.HasValue && other.attachReport.HasValue && !((object)this.attachReport).Equals(other.attachReport))) {
					return false;
				}
				if (this.emailTemplateFileFk.HasValue != other.emailTemplateFileFk.HasValue || (this.emailTemplateFileFk.HasValue && other.emailTemplateFileFk.HasValue && !((object)this.emailTemplateFileFk).Equals(other.emailTemplateFileFk))) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		/// <summary>
		/// XORs the hashes of exactly the columns Equals checks, skipping unset nullables, so rows
		/// that compare equal always hash alike. The properties are settable and the hash follows
		/// them, so a row must not be changed while it is a key in a hashed collection.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			hash ^= this.assessmentActionFk.GetHashCode();
			if (this.attachReport.HasValue) {
				hash ^= this.attachReport.GetHashCode();
			}
			if (this.emailTemplateFileFk.HasValue) {
				hash ^= this.emailTemplateFileFk.GetHashCode();
			}
			return hash;
		}
	}
	public partial class AssessmentActionUnit_rowdata : RowDataBase {
		public System.Guid id { get; set; }
		public System.Guid unitFk { get; set; }
		public System.Guid assessmentActionFk { get; set; }
		public bool isDeleted { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public int modSyncState { get; set; }
		public AssessmentActionUnit_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentActionUnit_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" unitFk:").Append(this.unitFk.ToString());
			buf.Append(" assessmentActionFk:").Append(this.assessmentActionFk.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			return buf.ToString();
		}
		/// <summary>
		/// The deep path copies all six properties one by one; only id, both keys and isDeleted
		/// later matter for equality.
		/// </summary>
		public AssessmentActionUnit_rowdata Clone(bool shallow) {
			if (shallow) return (AssessmentActionUnit_rowdata)this.MemberwiseClone();
			var clone = new AssessmentActionUnit_rowdata();
			clone.id = this.id;
			clone.unitFk = this.unitFk;
			clone.assessmentActionFk = this.assessmentActionFk;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			return clone;
		}
		/// <summary>
		/// Two links are equal when id, both foreign keys and isDeleted match; serverChangeDate and
		/// modSyncState are ignored.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as AssessmentActionUnit_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.unitFk).Equals(other.unitFk)) {
					return false;
				}
				if (!((object)this.assessmentActionFk).Equals(other.assessmentActionFk)) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		/// <summary>
		/// XOR ignores order and cancels equal inputs, so when unitFk equals assessmentActionFk the
		/// pair adds nothing; isDeleted adds 1 when true and 0 when false.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.unitFk.GetHashCode();
			hash ^= this.assessmentActionFk.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
	}
	/// <summary>
	/// Row for an assessment action: actionType and triggerType as ints, name, condition and
	/// description as text, an optional assessmentTypeFk and allUnits flag, optional min and max
	/// definition versions, and a short status.
	/// </summary>
	public class AssessmentAction_rowdata : RowDataBase {
		public System.Guid id { get; set; }
		public int actionType { get; set; }
		public int triggerType { get; set; }
		public string name { get; set; }
		public string condition { get; set; }
		public bool? allUnits { get; set; }
		public string description { get; set; }
		public System.Guid? assessmentTypeFk { get; set; }
		public bool isDeleted { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public int modSyncState { get; set; }
		public int? minDefinitionVersion { get; set; }
		public int? maxDefinitionVersion { get; set; }
		public short status { get; set; }
		public AssessmentAction_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentAction_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" actionType:").Append(this.actionType.ToString());
			buf.Append(" triggerType:").Append(this.triggerType.ToString());
			// Strings are appended as object, so a null name, condition or description appends
			// nothing after its label.
			buf.Append(" name:").Append((object)this.name);
			buf.Append(" condition:").Append((object)this.condition);
			buf.Append(" allUnits:").Append(this.allUnits.ToString());
			buf.Append(" description:").Append((object)this.description);
			buf.Append(" assessmentTypeFk:").Append(this.assessmentTypeFk.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buf.Append(" minDefinitionVersion:").Append(this.minDefinitionVersion.ToString());
			buf.Append(" maxDefinitionVersion:").Append(this.maxDefinitionVersion.ToString());
			buf.Append(" status:").Append(this.status.ToString());
			return buf.ToString();
		}
		/// <summary>
		/// Strings are shared rather than copied by both paths, which is harmless because strings
		/// cannot be changed in place.
		/// </summary>
		public AssessmentAction_rowdata Clone(bool shallow) {
			if (shallow) return (AssessmentAction_rowdata)this.MemberwiseClone();
			var clone = new AssessmentAction_rowdata();
			clone.id = this.id;
			clone.actionType = this.actionType;
			clone.triggerType = this.triggerType;
			clone.name = this.name;
			clone.condition = this.condition;
			clone.allUnits = this.allUnits;
			clone.description = this.description;
			clone.assessmentTypeFk = this.assessmentTypeFk;
			clone.isDeleted = this.isDeleted;
			clone.serverChangeDate = this.serverChangeDate;
			clone.modSyncState = this.modSyncState;
			clone.minDefinitionVersion = this.minDefinitionVersion;
			clone.maxDefinitionVersion = this.maxDefinitionVersion;
			clone.status = this.status;
			return clone;
		}
		/// <summary>
		/// Strings are compared ordinally, so case and culture matter: "Note" and "note" differ,
		/// while two null strings count as equal.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as AssessmentAction_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.actionType).Equals(other.actionType)) {
					return false;
				}
				if (!((object)this.triggerType).Equals(other.triggerType)) {
					return false;
				}
				if (!string.Equals(this.name, other.name, StringComparison.Ordinal)) {
					return false;
				}
				if (!string.Equals(this.condition, other.condition, StringComparison.Ordinal)) {
					return false;
				}
				if (this.allUnits.HasValue != other.allUnits.HasValue || (this.allUnits.HasValue && other.allUnits.HasValue && !((object)this.allUnits).Equals(other.allUnits))) {
					return false;
				}
				if (!string.Equals(this.description, other.description, StringComparison.Ordinal)) {
					return false;
				}
				if (this.assessmentTypeFk.HasValue != other.assessmentTypeFk.HasValue || (this.assessmentTypeFk.HasValue && other.assessmentTypeFk.HasValue && !((object)this.assessmentTypeFk).Equals(other.assessmentTypeFk))) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				// minDefinitionVersion and maxDefinitionVersion are compared independently; no
				// ordering between them is checked here.
				if (this.minDefinitionVersion.HasValue != other.minDefinitionVersion.HasValue || (this.minDefinitionVersion.HasValue && other.minDefinitionVersion.HasValue && !((object)this.minDefinitionVersion).Equals(other.minDefinitionVersion))) {
					return false;
				}
				if (this.maxDefinitionVersion.HasValue != other.maxDefinitionVersion.HasValue || (this.maxDefinitionVersion.HasValue && other.maxDefinitionVersion.HasValue && !((object)this.maxDefinitionVersion).Equals(other.maxDefinitionVersion))) {
					return false;
				}
				if (!((object)this.status).Equals(other.status)) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		/// <summary>
		/// Null strings and unset nullables add nothing, so a row with all optional columns empty
		/// hashes from id, actionType, triggerType, isDeleted and status alone.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.actionType.GetHashCode();
			hash ^= this.triggerType.GetHashCode();
			if (this.name != null) {
				hash ^= this.name.GetHashCode();
			}
			if (this.condition != null) {
				hash ^= this.condition.GetHashCode();
			}
			if (this.allUnits.HasValue) {
				hash ^= this.allUnits.GetHashCode();
			}
			if (this.description != null) {
				hash ^= this.description.GetHashCode();
			}
			if (this.assessmentTypeFk.HasValue) {
				hash ^= this.assessmentTypeFk.GetHashCode();
			}
			hash ^= this.isDeleted.GetHashCode();
			if (this.minDefinitionVersion.HasValue) {
				hash ^= this.minDefinitionVersion.GetHashCode();
			}
			if (this.maxDefinitionVersion.HasValue) {
				hash ^= this.maxDefinitionVersion.GetHashCode();
			}
			hash ^= this.status.GetHashCode();
			return hash;
		}
	}
	public partial class AssessmentSignature_rowdata : RowDataBase {
		public System.Guid id { get; set; }
		public System.Guid seriesFk { get; set; }
		public System.Guid staffUserFk { get; set; }
		public string fullName { get; set; }
		public string medicalCredentials { get; set; }
		/// <summary>
		/// signedDate is a System.DateTime, unlike serverChangeDate, which is a NodaTime Instant.
		/// </summary>
		public System.DateTime signedDate { get; set; }
		public int modSyncState { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		public AssessmentSignature_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentSignature_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" seriesFk:").Append(this.seriesFk.ToString());
			buf.Append(" staffUserFk:").Append(this.staffUserFk.ToString());
			buf.Append(" fullName:").Append((object)this.fullName);
			buf.Append(" medicalCredentials:").Append((object)this.medicalCredentials);
			buf.Append(" signedDate:").Append(this.signedDate.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			return buf.ToString();
		}
		public AssessmentSignature_rowdata Clone(bool shallow) {
			if (shallow) return (AssessmentSignature_rowdata)this.MemberwiseClone();
			var clone = new AssessmentSignature_rowdata();
			clone.id = this.id;
			clone.seriesFk = this.seriesFk;
			clone.staffUserFk = this.staffUserFk;
			clone.fullName = this.fullName;
			clone.medicalCredentials = this.medicalCredentials;
			clone.signedDate = this.signedDate;
			clone.modSyncState = this.modSyncState;
			clone.serverChangeDate = this.serverChangeDate;
			clone.isDeleted = this.isDeleted;
			return clone;
		}
		public override bool Equals(object obj) {
			var other = obj as AssessmentSignature_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.seriesFk).Equals(other.seriesFk)) {
					return false;
				}
				if (!((object)this.staffUserFk).Equals(other.staffUserFk)) {
					return false;
				}
				if (!string.Equals(this.fullName, other.fullName, StringComparison.Ordinal)) {
					return false;
				}
				if (!string.Equals(this.medicalCredentials, other.medicalCredentials, StringComparison.Ordinal)) {
					return false;
				}
				// DateTime.Equals compares ticks only, so two signedDate values with equal ticks
				// but different Kind count as equal.
				if (!((object)this.signedDate).Equals(other.signedDate)) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.seriesFk.GetHashCode();
			hash ^= this.staffUserFk.GetHashCode();
			if (this.fullName != null) {
				hash ^= this.fullName.GetHashCode();
			}
			if (this.medicalCredentials != null) {
				hash ^= this.medicalCredentials.GetHashCode();
			}
			// The name and credential strings join the hash only when not null, matching the
			// ordinal string comparison in Equals.
			hash ^= this.signedDate.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			return hash;
		}
	}
	/// <summary>
	/// Row for one definitionVersion of an assessment type, holding its assessmentTypeFk, optional
	/// report template link, naming text, optional publish and retired dates, and six PascalCase
	/// properties from OrderIndex to IsAllNotesIncluded.
	/// </summary>
	public class AssessmentTypeVersion_rowdata : RowDataBase {
		/// <summary>
		/// These six PascalCase properties take no part in ToString, the deep Clone path, Equals or
		/// GetHashCode; a deep clone leaves them at their defaults, while a shallow clone copies
		/// them.
		/// </summary>
		public int OrderIndex { get; set; }
		public int Type { get; set; }
		public short ApplicationRights { get; set; }
		public string Abbreviation { get; set; }
		public bool CanIncludeInProgressNote { get; set; }
		public bool IsAllNotesIncluded { get; set; }
		public System.Guid id { get; set; }
		public int definitionVersion { get; set; }
		public short versionType { get; set; }
		public System.Guid assessmentTypeFk { get; set; }
		public System.Guid? reportTemplateFk { get; set; }
		public string reportNameTemplate { get; set; }
		public string name { get; set; }
		public string description { get; set; }
		public System.DateTime? publishDate { get; set; }
		public int modSyncState { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		public System.DateTime? retiredDate { get; set; }
		public AssessmentTypeVersion_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentTypeVersion_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" definitionVersion:").Append(this.definitionVersion.ToString());
			buf.Append(" versionType:").Append(this.versionType.ToString());
			buf.Append(" assessmentTypeFk:").Append(this.assessmentTypeFk.ToString());
			buf.Append(" reportTemplateFk:").Append(this.reportTemplateFk.ToString());
			buf.Append(" reportNameTemplate:").Append((object)this.reportNameTemplate);
			buf.Append(" name:").Append((object)this.name);
			buf.Append(" description:").Append((object)this.description);
			buf.Append(" publishDate:").Append(this.publishDate.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buf.Append(" retiredDate:").Append(this.retiredDate.ToString());
			return buf.ToString();
		}
		public AssessmentTypeVersion_rowdata Clone(bool shallow) {
			// Only the shallow path keeps the PascalCase properties, because MemberwiseClone
			// copies every field.
			if (shallow) return (AssessmentTypeVersion_rowdata)this.MemberwiseClone();
			var clone = new AssessmentTypeVersion_rowdata();
			clone.id = this.id;
			clone.definitionVersion = this.definitionVersion;
			clone.versionType = this.versionType;
			clone.assessmentTypeFk = this.assessmentTypeFk;
			clone.reportTemplateFk = this.reportTemplateFk;
			clone.reportNameTemplate = this.reportNameTemplate;
			clone.name = this.name;
			clone.description = this.description;
			clone.publishDate = this.publishDate;
			clone.modSyncState = this.modSyncState;
			clone.serverChangeDate = this.serverChangeDate;
			clone.isDeleted = this.isDeleted;
			clone.retiredDate = this.retiredDate;
			return clone;
		}
		public override bool Equals(object obj) {
			var other = obj as AssessmentTypeVersion_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.definitionVersion).Equals(other.definitionVersion)) {
					return false;
				}
				if (!((object)this.versionType).Equals(other.versionType)) {
					return false;
				}
				if (!((object)this.assessmentTypeFk).Equals(other.assessmentTypeFk)) {
					return false;
				}
				if (this.reportTemplateFk.HasValue != other.reportTemplateFk.HasValue || (this.reportTemplateFk.HasValue && other.reportTemplateFk.HasValue && !((object)this.reportTemplateFk).Equals(other.reportTemplateFk))) {
					return false;
				}
				if (!string.Equals(this.reportNameTemplate, other.reportNameTemplate, StringComparison.Ordinal)) {
					return false;
				}
				if (!string.Equals(this.name, other.name, StringComparison.Ordinal)) {
					return false;
				}
				if (!string.Equals(this.description, other.description, StringComparison.Ordinal)) {
					return false;
				}
				// publishDate and retiredDate are compared as nullable DateTimes: both unset is a
				// match, and set values must have the same ticks.
				if (this.publishDate.HasValue != other.publishDate.HasValue || (this.publishDate.HasValue && other.publishDate.HasValue && !((object)this.publishDate).Equals(other.publishDate))) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				if (this.retiredDate.HasValue != other.retiredDate.HasValue || (this.retiredDate.HasValue && other.retiredDate.HasValue && !((object)this.retiredDate).Equals(other.retiredDate))) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		/// <summary>
		/// definitionVersion and versionType are always mixed in, so two versions of the same type
		/// with equal text still tend to hash apart.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.definitionVersion.GetHashCode();
			hash ^= this.versionType.GetHashCode();
			hash ^= this.assessmentTypeFk.GetHashCode();
			if (this.reportTemplateFk.HasValue) {
				hash ^= this.reportTemplateFk.GetHashCode();
			}
			if (this.reportNameTemplate != null) {
				hash ^= this.reportNameTemplate.GetHashCode();
			}
			if (this.name != null) {
				hash ^= this.name.GetHashCode();
			}
			if (this.description != null) {
				hash ^= this.description.GetHashCode();
			}
			if (this.publishDate.HasValue) {
				hash ^= this.publishDate.GetHashCode();
			}
			hash ^= this.isDeleted.GetHashCode();
			if (this.retiredDate.HasValue) {
				hash ^= this.retiredDate.GetHashCode();
			}
			return hash;
		}
	}
	/// <summary>
	/// Row for an assessment type with its type code, orderIndex, applicationRights, abbreviation
	/// and two note-inclusion flags; these columns share lower-case names with the PascalCase
	/// properties on AssessmentTypeVersion_rowdata.
	/// </summary>
	public class AssessmentType_rowdata : RowDataBase {
		public System.Guid id { get; set; }
		public int type { get; set; }
		public int orderIndex { get; set; }
		public int modSyncState { get; set; }
		public NodaTime.Instant serverChangeDate { get; set; }
		public bool isDeleted { get; set; }
		public short applicationRights { get; set; }
		public string abbreviation { get; set; }
		public bool canIncludeInProgressNote { get; set; }
		public bool isAllNotesIncluded { get; set; }
		public AssessmentType_rowdata() : this(Guid.NewGuid(), 2, NodaTime.Instant.MinValue) { }
		public AssessmentType_rowdata(System.Guid id, int modSyncState, NodaTime.Instant serverChangeDate) {
			this.id = id;
			this.modSyncState = modSyncState;
			this.serverChangeDate = serverChangeDate;
			this.isDeleted = false;
		}
		public override string ToString() {
			StringBuilder buf = new StringBuilder();
			buf.Append(" id:").Append(this.id.ToString());
			buf.Append(" type:").Append(this.type.ToString());
			buf.Append(" orderIndex:").Append(this.orderIndex.ToString());
			buf.Append(" modSyncState:").Append(this.modSyncState.ToString());
			buf.Append(" serverChangeDate:").Append(this.serverChangeDate.ToString());
			buf.Append(" isDeleted:").Append(this.isDeleted.ToString());
			buf.Append(" applicationRights:").Append(this.applicationRights.ToString());
			buf.Append(" abbreviation:").Append((object)this.abbreviation);
			buf.Append(" canIncludeInProgressNote:").Append(this.canIncludeInProgressNote.ToString());
			buf.Append(" isAllNotesIncluded:").Append(this.isAllNotesIncluded.ToString());
			return buf.ToString();
		}
		public AssessmentType_rowdata Clone(bool shallow) {
			if (shallow) return (AssessmentType_rowdata)this.MemberwiseClone();
			var clone = new AssessmentType_rowdata();
			clone.id = this.id;
			clone.type = this.type;
			clone.orderIndex = this.orderIndex;
			clone.modSyncState = this.modSyncState;
			clone.serverChangeDate = this.serverChangeDate;
			clone.isDeleted = this.isDeleted;
			clone.applicationRights = this.applicationRights;
			clone.abbreviation = this.abbreviation;
			clone.canIncludeInProgressNote = this.canIncludeInProgressNote;
			clone.isAllNotesIncluded = this.isAllNotesIncluded;
			return clone;
		}
		/// <summary>
		/// All columns except serverChangeDate and modSyncState take part, with abbreviation
		/// compared ordinally.
		/// </summary>
		public override bool Equals(object obj) {
			var other = obj as AssessmentType_rowdata;
			if (other != null) {
				if (!((object)this.id).Equals(other.id)) {
					return false;
				}
				if (!((object)this.type).Equals(other.type)) {
					return false;
				}
				if (!((object)this.orderIndex).Equals(other.orderIndex)) {
					return false;
				}
				if (!((object)this.isDeleted).Equals(other.isDeleted)) {
					return false;
				}
				if (!((object)this.applicationRights).Equals(other.applicationRights)) {
					return false;
				}
				if (!string.Equals(this.abbreviation, other.abbreviation, StringComparison.Ordinal)) {
					return false;
				}
				if (!((object)this.canIncludeInProgressNote).Equals(other.canIncludeInProgressNote)) {
					return false;
				}
				if (!((object)this.isAllNotesIncluded).Equals(other.isAllNotesIncluded)) {
					return false;
				}
				return true;
			}
			return base.Equals(obj);
		}
		/// <summary>
		/// isDeleted and both flags each XOR in 1 or 0. When canIncludeInProgressNote and
		/// isAllNotesIncluded are both true they cancel, hashing like both false, so id, type,
		/// orderIndex, applicationRights and abbreviation must tell such rows apart.
		/// </summary>
		public override int GetHashCode() {
			int hash = 0;
			hash ^= this.id.GetHashCode();
			hash ^= this.type.GetHashCode();
			hash ^= this.orderIndex.GetHashCode();
			hash ^= this.isDeleted.GetHashCode();
			hash ^= this.applicationRights.GetHashCode();
			if (this.abbreviation != null) {
				hash ^= this.abbreviation.GetHashCode();
			}
			hash ^= this.canIncludeInProgressNote.GetHashCode();
			hash ^= this.isAllNotesIncluded.GetHashCode();
			return hash;
		}
	}
	/// <summary>
	/// Stateless helpers that turn stored attribute strings into text for display.
	/// </summary>
	public static class AttributeTypeUtils {
		/// <summary>
		/// Takes each attribute's Name, orders the names by the key Defines.Identity returns for
		/// them, and joins them with "; ". An empty sequence yields an empty string, and a null
		/// sequence makes Select throw ArgumentNullException.
		/// </summary>
		public static string FormatUserList(IEnumerable<IUserListAttribute> userListAttributes) {
			var userNames = userListAttributes.Select(user => user.Name).OrderBy(Silhouette.Shared.Util.Defines.Identity);
			return string.Join("; ", userNames);
		}
		/// <summary>
		/// Returns value unchanged for null, empty or whitespace input or a null attributeType.
		/// Otherwise it picks a branch from attributeType.dataType. Any exception inside the switch
		/// is caught and the original string returned. Data types with no case, and image captures
		/// kept as ids, reach the final return value.
		/// </summary>
		public static string FormatValue(string value, AttributeType_rowdata attributeType, string dateFormat, bool keepImageCapturesAsListOfIds) {
			if (string.IsNullOrWhiteSpace(value) || attributeType == null) return value;
			try {
				// dataType is an int, so each case casts its AttributeTypeDataType member to int
				// to match.
				switch (attributeType.dataType) {
					case (int)AttributeTypeDataType.UserList:
						// This exception never reaches the caller: the catch below takes it, so a
						// UserList value comes back unformatted.
						throw new NotSupportedException($"The UserList type (AttributeTypeId {attributeType.id}) is not supported for this assessment type.");
					case (int)AttributeTypeDataType.Date:
						// Stored dates must match yyyy/MM/dd HH:mm:ss exactly under the invariant
						// culture; anything else throws FormatException and the raw value is
						// returned. The result uses dateFormat, and a null or empty dateFormat
						// gives the general "G" pattern.
						var daValue = DateTime.ParseExact(value, "yyyy/MM/dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
						return daValue.ToString(dateFormat, System.Globalization.CultureInfo.InvariantCulture);
					case (int)AttributeTypeDataType.Decimal:
						// NumberStyles.Any accepts signs, thousands separators, parentheses and
						// exponents, so "1,234.50" parses to 1234.50 before it is handed to
						// NotesDecimalString.
						if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimal decValue)) {
							return Silhouette.Common.Util.NotesUtil.NotesDecimalString(decValue);
						}
						else return value;	// dont break anything if it isnt valid, just output the original string
					case (int)AttributeTypeDataType.SourceList:
						// The stored value is parsed by LookupNoteValue.FromDatabaseValue and its
						// display string returned; if either call throws, the catch returns the
						// raw value.
						return DataAccess.DataTypes.LookupNoteValue.FromDatabaseValue(value).GetDisplayString();
					case (int)AttributeTypeDataType.MultiSelectList:
						// Trim removes only leading and trailing semicolons, then each remaining
						// one becomes ", ": ";red;blue;" gives "red, blue", while "red;;blue"
						// gives "red, , blue".
						return value.Trim(';').Replace(";", ", ");
					case (int)AttributeTypeDataType.Boolean:
						// bool.Parse accepts "True" or "False" in any case with surrounding
						// whitespace; other text such as "1" throws and the raw value is returned.
						bool boValue = bool.Parse(value);
						return boValue ? "Yes" : "No";
					case (int)AttributeTypeDataType.ImageCapture:
						// break leaves the switch and reaches the final return, so the
						// comma-separated ids come back as stored.
						if (keepImageCapturesAsListOfIds) {
							break;
						}
						else {
							// The count is commas plus one, so "a,b,c" gives 3 and the text "3
							// images", while a single id with no comma gives "1 image".
							var num = value.Count(x => x == ',') + 1;
							switch (num) {
								case 0: return string.Empty;
								case 1: return "1 image";
								default: return $"{num} images";
							}
						}
				}
			}
			catch {
				// The catch has no filter, so every exception type ends here, including the
				// NotSupportedException raised for UserList.
				return value;	// dont break anything if it isnt valid, just output the original string
			}
			return value;
		}
	}
}
