using System.Threading.Tasks;
using Silhouette.Api.Admin.Dtos;
using Silhouette.Api.Http;
using Silhouette.Api.Note;
using Silhouette.Api.Security;
using Silhouette.Api.Security.Authorization;
using Silhouette.Common.OperationHandling;
using Silhouette.DataAccess;
using Silhouette.DataAccess.Domain;
using Silhouette.Shared;
using Silhouette.Shared.Security;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Microsoft.Web.Http;

namespace Silhouette.Api.Admin.User
{
	[ApiVersion("4.0")]
	[RoutePrefix("v{version:apiVersion}/user")]
	public class UserController : GaltetecApiController
	{
		private readonly IUserService userService;
		private readonly IClaimsPrincipalProvider claimsPrincipalProvider;

		public UserController(IUserService userService, IClaimsPrincipalProvider claimsPrincipalProvider)
		{
			this.userService = userService ?? throw new ArgumentNullException(nameof(userService));
			this.claimsPrincipalProvider = claimsPrincipalProvider;
		}


		[ResponseType(typeof(UserDto))]
		[HttpGet]
		[Route("{id}")]
		public IHttpActionResult Get(Guid id)
		{
			var operationResult = userService.Get(id);
			return GenerateActionResult(operationResult);
		}

		/// <summary>
		/// Gets the userId and Name for users who are are Silhouette staff.
		/// </summary>
		/// <returns></returns>
		[ResponseType(typeof(UserListStaffUserDto))]
		[HttpGet]
		[Route("names")]
		public IHttpActionResult GetStaffUserNames()
		{
			// Stays null if the ETag lookup fails; the data is then fetched and returned without
			// an ETag.
			string eTag = null;
			var eTagOperationResult = userService.GetETag();
			if (eTagOperationResult.Success)
			{
				eTag = eTagOperationResult.Result;
				// The ETag is checked before loading the list, so a matching client gets 304
				// without a database read.
				if (Request.DoesETagMatch(eTag))
				{
					// Nothing has changed, so no need to hit the database to
					// fetch the data.
					return NotModified(eTag, null);
				}
			}


			var operationResult = userService.GetStaffUserNames();
			return GenerateActionResult(operationResult, null, eTag);
		}


		/// <summary>
		/// Gets users from Silhouette.
		/// </summary>
		/// <returns></returns>
		[ResponseType(typeof(PaginatedDatasetResponse<UserDto>))]
		[Route("")]
		[HttpGet]
		public IHttpActionResult Get(string query = null, Guid? staffGroupId = null, Guid? accessGroupId = null, Guid? emailRecipientGroupId = null, Guid? emailRecipientGroupIdExclude = null, bool includeHomeUsers = true, int page = 0, int pageSize = Constants.DefaultPageSize)
		{
			// Include and exclude are mutually exclusive. CreateEmailRecipientGroupParameter would
			// silently prefer the include id, so both are rejected here instead.
			if (emailRecipientGroupId.HasValue && emailRecipientGroupIdExclude.HasValue)
			{
				return BadRequest("Cannot provide both and emailRecipientGroupId and excludeEmailRecipientId");
			}

			QueryParameter<Guid> emailRecipientGroupParameter = CreateEmailRecipientGroupParameter(emailRecipientGroupId, emailRecipientGroupIdExclude);

			var operationResult = userService.Get(query, staffGroupId, accessGroupId, emailRecipientGroupParameter, includeHomeUsers, page, pageSize);
			return GenerateActionResult(operationResult);
		}

		/// <summary>
		/// Home-user export needs ViewUser, but clinical export needs ManageUser.
		/// </summary>
		[AuthorizeSilhouetteRights(UserRights.ViewUser)]
		[Route("exportHomeUsers")]
		[HttpGet]
		public async Task<HttpResponseMessage> GetHomeRolesCsv()
		{
			return await GetCsv(UserType.HomeUser);
		}

		[AuthorizeSilhouetteRights(UserRights.ManageUser)]
		[Route("exportClinicalUsers")]
		[HttpGet]
		public async Task<HttpResponseMessage> GetClinicalRolesCsv()
		{
			return await GetCsv(UserType.Clinical);
		}

		/// <summary>
		/// The stream is passed to the attachment response rather than disposed here.
		/// </summary>
		public async Task<HttpResponseMessage> GetCsv(UserType userType)
		{
			var stream = new MemoryStream();
			await userService.GetCsv(stream, userType);

			// Any type other than Clinical gets the home-users file name.
			var fileName = userType == UserType.Clinical ? "ClinicalUsers.csv" : "HomeUsers.csv";
			return GetResponseWithAttachment(stream, fileName);
		}

		/// <summary>
		/// (Silhouette) Creates a user.
		/// </summary>
		/// <param name="user">A user dto.</param>
		/// <returns></returns>
		[AuthorizeSilhouetteRights(UserRights.ManageUser)]
		[ResponseType(typeof(UserDto))]
		[Route("")]
		[HttpPost]
		public async Task<IHttpActionResult> Post(UserDto user)
		{
			// A missing body returns a ValidationFailed result with a field error rather than a
			// bare BadRequest.
			if (user == null)
			{
				var badRequestResult = OperationResult.Error(OperationStatus.ValidationFailed, new OperationError("User", "A User must be provided."));
				return GenerateActionResult(badRequestResult);
			}


			// Creation never accepts a client-chosen Id; updates go through Put.
			if (user.Id.HasValue)
			{
				var operationResult = OperationResult.Error(OperationStatus.ValidationFailed, new OperationError("Id", "Please do not provide an Id when saving a new user. Use Put to update."));
				return GenerateActionResult(operationResult);
			}


			var result = await userService.CreateAsync(user);

			return GenerateActionResult(result);
		}

		/// <summary>
		/// (Silhouette) Updates the status of the user for Silhouette.
		/// </summary>
		/// <param name="id">The id of the user to update.</param>
		/// <param name="request">The request containing the new status.</param>
		/// <returns></returns>
		[AuthorizeSilhouetteRights(RequireRights.Any, UserRights.ManageUser, UserRights.ViewUser)]
		[Route("{id}/status")]
		[HttpPut]
		public IHttpActionResult UpdateUserStatus(Guid id, UpdateUserStatusDto request)
		{
			// The route id and body id must agree, otherwise the request gets a 400 with no
			// detail.
			if (request == null || id != request.Id)
			{
				return BadRequest();
			}

			var operationResult = userService.UpdateUserStatus(id, request.Status);
			return GenerateActionResult(operationResult);
		}

		/// <summary>
		/// (Silhouette) Updates a user.
		/// </summary>
		/// <param name="id">The id of the user to update.</param>
		/// <param name="user">A user dto.</param>
		/// <returns></returns>
		[ResponseType(typeof(UserDto))]
		[Route("{id}")]
		[HttpPut]
		public IHttpActionResult Put(Guid id, UserDto user)
		{
			if (user == null)
			{
				var badRequestResult = OperationResult.Error(OperationStatus.ValidationFailed, new OperationError("User", "A User must be provided."));
				return GenerateActionResult(badRequestResult);
			}


			// Update is given only the dto, so the user is identified by its Id, not by the route
			// id.
			if (!user.Id.HasValue)
			{
				var operationResult = OperationResult.Error(OperationStatus.ValidationFailed, new OperationError("Id", "An Id must be provided to update a User."));
				return GenerateActionResult(operationResult);
			}

			var result = userService.Update(user);

			return GenerateActionResult(result);
		}

		/// <summary>
		/// (Silhouette) Deletes a user.
		/// </summary>
		/// <param name="id">The id of the user to delete.</param>
		/// <returns></returns>
		[AuthorizeSilhouetteRights(UserRights.ManageUser)]
		[Route("{id}")]
		[HttpDelete]
		public IHttpActionResult Delete(Guid id)
		{
			var operationResult = userService.Delete(id);
			return GenerateActionResult(operationResult);
		}


		/// <summary>
		/// Gets the number of email recipient groups that the specified user is in.
		/// </summary>
		/// <param name="id">The id of the user.</param>
		/// <returns>The number of email recipient groups that the specified user is in.</returns>
		[HttpGet]
		[Route("{id}/emailrecipientgroupcount")]
		public IHttpActionResult EmailRecipientGroupCount(Guid id)
		{
			var operationResult = userService.GetEmailRecipientGroupCount(id);
			return GenerateActionResult(operationResult);
		}


		/// <summary>
		/// Returns null when neither id is given, meaning no recipient-group filter. The flag is
		/// true to include members of the group and false to exclude them.
		/// </summary>
		private static QueryParameter<Guid> CreateEmailRecipientGroupParameter(Guid? emailRecipientGroupId, Guid? emailRecipientIdExclude)
		{
			QueryParameter<Guid> emailRecipientGroupParameter = null;
			if (emailRecipientGroupId.HasValue)
			{
				emailRecipientGroupParameter = new QueryParameter<Guid>(emailRecipientGroupId.Value, true);
			}
			else if (emailRecipientIdExclude.HasValue)
			{
				emailRecipientGroupParameter = new QueryParameter<Guid>(emailRecipientIdExclude.Value, false);
			}

			return emailRecipientGroupParameter;
		}
	}
}
