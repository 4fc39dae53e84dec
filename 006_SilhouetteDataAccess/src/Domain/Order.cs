using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Claims;
using NodaTime;
using Silhouette.AuditLog;
using Silhouette.Common.Util;
using Silhouette.DataAccess.Audit;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.DataTypes;
using Silhouette.DataAccess.Framework;
using Silhouette.DataAccess.Repositories;
using Silhouette.Shared.Security;

namespace Silhouette.DataAccess.Domain
{
	/// <summary>
	/// Domain object over a single Order row. It uses the same snapshot-and-diff auditing pattern
	/// as NetworkConfiguration.
	/// </summary>
	public class Order : IDomainObject, ISoftDeletableDomainObject, IVersioned
	{
		private RowClasses.Order_rowdata row;
		private RowClasses.Order_rowdata originalRow;
		private readonly List<AuditLog.LogItems> auditItems = new List<AuditLog.LogItems>();
        
		/// <summary>
		/// Human readable order identifier, this could be filled out automatically from some system (like an ERP)
		/// it is meant to uniquely identify an Order in the system that is user accessible (more so than the guid, or the auto generated ids
		/// that Silhouette assigns to these).
		/// </summary>
		public string OrderId
		{
			get
			{
				// These accessors read the field row directly, so they throw if Row was never
				// assigned.
				return this.row.orderId;
			}
		}
		 
		/// <summary>
		/// The encounter for this order.
		/// </summary>
		public System.Guid EncounterId
		{ 
			get
			{
				return this.row.encounterFk;
			}
		}
		/// <summary>
		/// Gets the Is Deleted
		/// </summary>
		public bool IsDeleted
		{
			get { return this.row.isDeleted; }
		}
		/// <summary>
		/// Gets or sets the Description
		/// </summary>
		public string Description
		{
			get
			{
				return this.row.description;
			}
			set
			{
				this.row.description = value;
			}
		}
		/// <summary>
		/// Gets or sets the Status
		/// </summary>
		public OrderStatus Status
		{
			get
			{
				// The cast does not check that the stored int is a defined OrderStatus member. An
				// unknown number is returned as an undefined enum value.
				return (OrderStatus)this.row.status;
			}
			set
			{
				this.row.status = (int)value;
			}
		}
		/// <summary>
		/// Gets or sets the Scheduled Date Utc
		/// </summary>
		public Instant ScheduledDateUtc
		{
			get
			{
				// The stored DateTime is treated as UTC. The setter writes it back through
				// ToDateTimeUtc, so round trips keep it in UTC.
				return DateHelper.ToInstantFromUtc(this.row.scheduledDateUtc);
			}
			set
			{
				this.row.scheduledDateUtc = value.ToDateTimeUtc();
			}
		}
		/// <summary>
		/// Gets or sets the Max Assessments
		/// </summary>
		public int? MaxAssessments
		{
			get { return this.row.maxAssessments; }
			set { this.row.maxAssessments = value; }
		}
		/// <summary>
		/// Gets or sets the Expected Assessment Type Id
		/// </summary>
		public System.Guid? ExpectedAssessmentTypeId
		{
			get { return this.row.expectedAssessmentTypeFk; }
			set { this.row.expectedAssessmentTypeFk = value; }
		}
		/// <summary>
		/// Gets the Assessment Type Version Id
		/// </summary>
		public System.Guid AssessmentTypeVersionId
		{
			get { return this.Row.assessmentTypeVersionFk; }
		}

		/// <summary>
		/// This method will create a new instance of <see cref="Order"/> invoking all
		/// constructors as required, but will not save it to the database. (<see cref="IsNew"/> will be <c>true</c>)
		/// </summary>
		/// <returns>
		/// A new <see cref="Order"/> that has not been saved to the database yet.
		/// </returns>
		public static Order CreateNew(string orderId, System.Guid assessmentTypeVersionId, string description, OrderStatus status, DateTime scheduledDateUtc, System.Guid encounterId, int? maxAssessments, System.Guid? expectedAssessmentTypeId)
		{
			// IsNew must come before Row so the setter leaves originalRow null. Otherwise the
			// first Save would be audited as an update instead of a creation.
			var rtn = new Order
			{
			    IsNew = true,
			  	Row = new Order_rowdata
			  	{
					orderId = orderId,
					assessmentTypeVersionFk = assessmentTypeVersionId,
					description = description,
					status = (int) status,
					scheduledDateUtc = scheduledDateUtc,
					encounterFk = encounterId,
					maxAssessments = maxAssessments,
					expectedAssessmentTypeFk = expectedAssessmentTypeId,
					lastCentralChangeDate = SystemTime.UtcNow()
				}
			};
			return rtn;
		}

		/// <summary>
		/// Counts the orders for patient with the specified <paramref name="status"/>.
		/// Passing <c>null</c> will count all orders for the patient.
		/// </summary>
		/// <param name="patientId">The patient.</param>
		/// <param name="status">The order status or <c>null</c></param>
		/// <returns>The count for the patient</returns>
		public static int CountForPatient(Guid patientId, OrderStatus? status)
		{
			return Database.Instance.Order.CountForPatient(patientId, status);
		}

		/// <summary>
		/// Selects orders for a given patient.
		/// as defined by the specified offset, fetch, and sort expression parameters.
		/// </summary>
		/// <param name="patientId">The patient.</param>
		/// <param name="status">The order status or <c>null</c></param>
		/// <param name="offset">The offset to start return rows from.</param>
		/// <param name="fetch">The number of rows to return.</param>
		/// <param name="sortExpression">The value that specifies how and by what fields the list of rows should be sorted.</param>
		public static List<Order> SelectByPatient(Guid patientId, OrderStatus? status, int offset, int fetch, OrderSortExpression sortExpression)
		{
			// Each returned row is wrapped through Load(row), so every result starts clean with
			// its own snapshot.
			return Database.Instance.Order.SelectByPatient(patientId, status, offset, fetch, sortExpression).Select(Load).ToList();
		}
		
		/// <summary>
		/// Search the underlying datastore for the specified criteria, returning a paginated set of rows.
		/// </summary>
		/// <param name="searchText">
		/// A string used for a FULLTEXT CONTAINS style predicate.
		/// Passing @c null or an empty string will not apply any fulltext based predicate.
		/// </param>
		/// <param name="filters">
		/// A list of equality based predicates to be applies to the query.
		/// </param>
		/// <param name="offset">The offset to start return rows from.</param>
		/// <param name="fetch">The number of rows to return.</param>
		/// <param name="sortExpression">The value that specifies how and by what fields the list of rows should be sorted.</param>
	    /// <param name="user">The user object. This is needed to pull back results from the search query adhering to the user's scope</param>
		public static PaginatedDataset<OrderSearchResultRow> Search(string searchText, IList<SearchFilter> filters, int offset, int fetch, OrderSortExpression sortExpression, SilhouetteUserInfo user)
		{
			return Database.Instance.Order.Search(searchText, filters, offset, fetch, sortExpression, user);
		}

		/// <summary>
		/// Returns a list of <see cref="Order"/>s for a given wound.
		/// </summary>
		public static List<Order> SelectByWound(Guid woundId)
		{
			return (from row in Database.Instance.Order.SelectByWound(woundId)
					select Order.Load(row)).ToList();
		}

		/// <summary>
		/// Gets the orders for a given encounter id and order id.
		/// </summary>
		/// <param name="encounterId">Encounter id of the orders to retrieve.</param>
		/// <param name="orderId">Order Id of the orders to retrieve.</param>
		/// <param name="includeDeleted">if <c>true</c>, includes deleted orders in the results</param>
		/// <returns>
		/// A list of <see cref="Order"/>s based on the specified encounter id and order Id
		/// </returns>
		public static List<Order> SelectByEncounterAndOrderId(Guid encounterId, string orderId, bool includeDeleted)
		{
			return (from row in Database.Instance.Order.SelectByEncounterAndOrderId(encounterId, orderId, includeDeleted)
				select Order.Load(row)).ToList();

		}

		/// <summary>
		/// Forwards the includeDeleted flag to the data layer. Returns null when no row matches.
		/// </summary>
		public static Order Load(Guid id, bool includeDeleted)
		{
			return Load((Database.Instance.Order as IDataAccessBase<Order_rowdata>).select(id, includeDeleted));
		}
		public static List<Order> SelectByAssessment(Guid assessmentId)
		{
			return (from row in Database.Instance.Order.SelectByAssessment(assessmentId)
					select Order.Load(row)).ToList();
		}

		/// <summary>
		/// Unique identifier for this <see cref="Order"/>.
		/// </summary>
		public System.Guid Id
		{
			get { return this.Row.id; }
		}

		/// <summary>
		/// The audit logging identifier for this class
		/// </summary>
		public LoggingType LoggingType
		{
			get { return LoggingType.Order; }
		}
		
		/// <summary>
		/// The underlying datarow.
		/// </summary>
		public RowClasses.Order_rowdata Row
		{
			get
			{
				return this.row;
			}
			
			// When IsNew is false, the setter clones the incoming row as the audit and dirty
			// baseline. When the object is new, or the row is null, it clears the baseline.
			internal set
			{
				this.row = value;

				if (value != null && !IsNew)
					this.originalRow = value.Clone(false);
				else
					this.originalRow = null;
			}
		}
		
		public long Version
		{
			get { return Row.serverChangeDate.ToUnixTimeTicks(); }
		}

		/// <summary>
		/// If <c>true</c>, this object has not been saved to the database yet.
		/// </summary>
		public bool IsNew { get; protected set; }

		public bool IsDirty
		{
			// A new object is always dirty. Otherwise this relies on the row class's Equals
			// comparing field values against the snapshot.
			get { return IsNew || !row.Equals(this.originalRow); }
		}
		        
		public static bool IsUndefinedId(System.Guid id)
		{
			return id.Equals(System.Guid.Empty);
		}
		
		/// <summary>
		/// Load the <see cref="Row"/> based on a unique identifier.
		/// </summary>
		/// <param name="id">Uniuqe identifier of the <see cref="Row"/> to load.</param>
		/// <returns>A <see cref="Order"/> based on the specified unique identifier.</returns>
		public static Order Load(System.Guid id)
		{
			return Load((Database.Instance.Order as IDataAccessBase<Order_rowdata>).select(id));
		}
		
		/// <summary>
		/// Loads a <see cref="Order"/> object from the passed in rowdata 
		/// </summary>
		/// <param name="row">The rowdata to use in the construction of the <see cref="Order"/> object</param>
		/// <returns>
		/// A new <see cref="Order"/> object that uses the specified rowdata as the 
		/// underlying data values, or <c>null</c> if passed <c>null</c>.</returns>
		public static Order Load(RowClasses.Order_rowdata row)
		{
			if (row == null) return null;
			
			var rtn = new Order();
			rtn.Row = row;
			
			return rtn;
		}
		
		/// <summary>
		/// Audit entries are logged before the database write. If insert or update throws, the
		/// entries remain while IsNew and the snapshot stay unchanged.
		/// </summary>
		public void Save(bool logChanges)
		{
			if (logChanges)
			{
				PopulateAuditItems(hardDelete:false);
				if (this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
			}

			if (IsNew)
			{
				try
				{
					Database.Instance.Order.insert(Row);
					
				}
				catch (Exception)
				{
					throw;
				}
				
				this.IsNew = false;
			}
			else
			{
				Database.Instance.Order.update(Row);
			}

			// Re-snapshot after a successful write, so an immediate second Save produces no field
			// diffs.
			this.originalRow = row.Clone(false);
		}
		
		/// <summary>
		/// Soft or Hard-deletes the object from the database.  This will also register the
		/// delete as a change in the change log.
		/// </summary>
		/// <param name="hardDelete"><c>true</c> to Hard Delete and <c>false</c> to soft-delete</param>
		public void Delete(bool hardDelete)
		{
			Delete(hardDelete, true);
		}

	    /// <summary>
	    /// Soft or Hard-deletes the object from the database, optionally registering the delete in the change log.
	    /// </summary>
		public void Delete(bool hardDelete, bool logChanges)
		{
			if (logChanges)
			{
				if(hardDelete == false)
				{
					// The flag must be set before PopulateAuditItems so the update branch sees
					// isDeleted change and logs it.
					this.row.isDeleted = true;
				}
				PopulateAuditItems(hardDelete:hardDelete);
				if(this.auditItems.Count > 0)
				{
					AuditLog.LogChanges(this.auditItems);
				}
				
			}
			(Database.Instance.Order as IDataAccessBase<Order_rowdata>).delete(Row.id, hardDelete);
		}

	    private void PopulateAuditItems(bool hardDelete)
		{
			// The user from the ambient audit context wins. The claims principal is the fallback.
			var userInfo = AuditContext.Current?.User ?? ClaimsPrincipal.Current.GetAuditLogUser();

			//Clear out the existing audit. We want the latest object changes.
			this.auditItems.Clear();
			if (this.Row == null && this.originalRow == null) 
				return;

			var auditLogActionId = AuditContext.Current?.AuditAction?.AuditLogActionId;
			var objectType = AuditLog.GetLoggingType(this.LoggingType);
			// The live row can be null on delete, so the id is taken from the snapshot in that
			// case.
			var objectId = (this.Row != null) ? this.Row.id : this.originalRow.id;

			//New object
			if (this.originalRow == null)
			{
				// The Guid? overload is used for id and foreign-key fields, so LogItems also
				// receives the typed new Guid. Other fields go through the object overload.
				AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.Order.Id, oldValue:default(System.Guid?), newValue:this.Row.id, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "encounterFk", AuditLogControlIds.Order.EncounterFk, oldValue:default(System.Guid?), newValue:this.Row.encounterFk, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.Order.ModSyncState, oldValue:null, newValue:this.Row.modSyncState, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Order.LastCentralChangeDate, oldValue:null, newValue:this.Row.lastCentralChangeDate, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "orderId", AuditLogControlIds.Order.OrderId, oldValue:null, newValue:this.Row.orderId, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "scheduledDateUtc", AuditLogControlIds.Order.ScheduledDateUtc, oldValue:null, newValue:this.Row.scheduledDateUtc, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "status", AuditLogControlIds.Order.Status, oldValue:null, newValue:this.Row.status, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "description", AuditLogControlIds.Order.Description, oldValue:null, newValue:this.Row.description, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "expectedAssessmentTypeFk", AuditLogControlIds.Order.ExpectedAssessmentTypeFk, oldValue:default(System.Guid?), newValue:this.Row.expectedAssessmentTypeFk, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "maxAssessments", AuditLogControlIds.Order.MaxAssessments, oldValue:null, newValue:this.Row.maxAssessments, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.Order.IsDeleted, oldValue:null, newValue:this.Row.isDeleted, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Order.AssessmentTypeVersionFk, oldValue:default(System.Guid?), newValue:this.Row.assessmentTypeVersionFk, logAll: true, auditLogActionId:auditLogActionId);
			}
			//Delete
			else if (this.Row == null || hardDelete)
			{
				AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.Order.Id, oldValue:this.originalRow.id, newValue:default(System.Guid?), logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "encounterFk", AuditLogControlIds.Order.EncounterFk, oldValue:this.originalRow.encounterFk, newValue:default(System.Guid?), logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.Order.ModSyncState, oldValue:this.originalRow.modSyncState, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Order.LastCentralChangeDate, oldValue:this.originalRow.lastCentralChangeDate, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "orderId", AuditLogControlIds.Order.OrderId, oldValue:this.originalRow.orderId, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "scheduledDateUtc", AuditLogControlIds.Order.ScheduledDateUtc, oldValue:this.originalRow.scheduledDateUtc, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "status", AuditLogControlIds.Order.Status, oldValue:this.originalRow.status, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "description", AuditLogControlIds.Order.Description, oldValue:this.originalRow.description, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "expectedAssessmentTypeFk", AuditLogControlIds.Order.ExpectedAssessmentTypeFk, oldValue:this.originalRow.expectedAssessmentTypeFk, newValue:default(System.Guid?), logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "maxAssessments", AuditLogControlIds.Order.MaxAssessments, oldValue:this.originalRow.maxAssessments, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.Order.IsDeleted, oldValue:this.originalRow.isDeleted, newValue:null, logAll: true, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Order.AssessmentTypeVersionFk, oldValue:this.originalRow.assessmentTypeVersionFk, newValue:default(System.Guid?), logAll: true, auditLogActionId:auditLogActionId);
			}
			//Update
			else
			{
				// In the update branch only fields whose invariant-culture text differs are
				// logged. For example, maxAssessments going from null to 0 logs old "" and new
				// "0".
				AddAuditItemIfRequired(userInfo, objectId, objectType, "id", AuditLogControlIds.Order.Id, oldValue:this.originalRow.id, newValue:this.Row.id, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "encounterFk", AuditLogControlIds.Order.EncounterFk, oldValue:this.originalRow.encounterFk, newValue:this.Row.encounterFk, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "modSyncState", AuditLogControlIds.Order.ModSyncState, oldValue:this.originalRow.modSyncState, newValue:this.Row.modSyncState, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "lastCentralChangeDate", AuditLogControlIds.Order.LastCentralChangeDate, oldValue:this.originalRow.lastCentralChangeDate, newValue:this.Row.lastCentralChangeDate, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "orderId", AuditLogControlIds.Order.OrderId, oldValue:this.originalRow.orderId, newValue:this.Row.orderId, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "scheduledDateUtc", AuditLogControlIds.Order.ScheduledDateUtc, oldValue:this.originalRow.scheduledDateUtc, newValue:this.Row.scheduledDateUtc, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "status", AuditLogControlIds.Order.Status, oldValue:this.originalRow.status, newValue:this.Row.status, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "description", AuditLogControlIds.Order.Description, oldValue:this.originalRow.description, newValue:this.Row.description, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "expectedAssessmentTypeFk", AuditLogControlIds.Order.ExpectedAssessmentTypeFk, oldValue:this.originalRow.expectedAssessmentTypeFk, newValue:this.Row.expectedAssessmentTypeFk, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "maxAssessments", AuditLogControlIds.Order.MaxAssessments, oldValue:this.originalRow.maxAssessments, newValue:this.Row.maxAssessments, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "isDeleted", AuditLogControlIds.Order.IsDeleted, oldValue:this.originalRow.isDeleted, newValue:this.Row.isDeleted, logAll: false, auditLogActionId:auditLogActionId);
				AddAuditItemIfRequired(userInfo, objectId, objectType, "assessmentTypeVersionFk", AuditLogControlIds.Order.AssessmentTypeVersionFk, oldValue:this.originalRow.assessmentTypeVersionFk, newValue:this.Row.assessmentTypeVersionFk, logAll: false, auditLogActionId:auditLogActionId);
			}
		}

		private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, System.Guid auditLogControlId, object oldValue, object newValue, bool logAll, System.Guid? auditLogActionId = null)
		{
			// Null becomes an empty string, and the invariant culture keeps the formatting of
			// dates and numbers independent of the machine locale. A change from null to empty
			// description text produces no entry.
			var strOldValue = oldValue != null ? Convert.ToString(oldValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
			var strNewValue = newValue != null ? Convert.ToString(newValue, System.Globalization.CultureInfo.InvariantCulture) : string.Empty;

			if (logAll || (strOldValue != strNewValue))
			{
				var item = new AuditLog.LogItems(
				objectId,
				identity,
				auditLogControlId,
					objectProperty,
					strOldValue,
					strNewValue,
					SystemClock.Instance.GetCurrentInstant(),
					auditLogActionId: auditLogActionId);
				            
				this.auditItems.Add(item);
			}
		}

		private void AddAuditItemIfRequired(Silhouette.Shared.Security.AuditLogUser identity, System.Guid objectId, string objectType, string objectProperty, System.Guid auditLogControlId, System.Guid? oldValue, System.Guid? newValue, bool logAll, System.Guid? auditLogActionId = null)
		{
			// Guids are compared as their default hyphenated string form, and a null Guid? becomes
			// an empty string.
			var strOldValue = oldValue.HasValue ? oldValue.Value.ToString() : string.Empty;
			var strNewValue = newValue.HasValue ? newValue.Value.ToString() : string.Empty;
	    
			if (logAll || (strOldValue != strNewValue))
			{
				var item = new AuditLog.LogItems(
				objectId,
				identity,
				auditLogControlId,
					objectProperty,
					strOldValue,
					strNewValue,
					SystemClock.Instance.GetCurrentInstant(),
					newValueObjectId: newValue,
					auditLogActionId: auditLogActionId);
				            
                
				this.auditItems.Add(item);
			}
		}
    }
}
