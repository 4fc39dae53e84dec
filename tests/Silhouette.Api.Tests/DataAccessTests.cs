using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// Admin jobs whose request passes routing, versioning and authorization and reaches the data
    /// access, which is joined up to SQL Server: here they end in SQL Server's connection error.
    /// </summary>
    [Collection(ApiCollection.Name)]
    public class DataAccessTests
    {
        /// <summary>
        /// A fixed subject claim, the same one used in the other API tests.
        /// </summary>
        private const string StaffUser = "sub=6f1c2a4e-2b7d-4c55-9d7e-0c1f6b1a7e21";
        private const string Clinical = "staff_user_type=Clinical";

        /// <summary>Every right of every rights enum the API checks.</summary>
        private static readonly string[] AllRights = new[]
            {
                "OrganizationRights", "UserRights", "UnitRights", "PatientRights", "WoundRights",
                "AssessmentRights", "ImagingRights", "OrderRights", "ProductRights"
            }
            .Select(type => type + "=-1")
            .ToArray();

        private readonly ApiServer api;

        public DataAccessTests(ApiServer api)
        {
            this.api = api;
        }

        /// <summary>
        /// A 500 with SqlException shows that routing, versioning and authorisation all let the
        /// request through.
        /// </summary>
        [Theory]
        [InlineData("v4.0/unit/unitcount")]
        [InlineData("v4.0/user")]
        [InlineData("v4.0/home-user/by-patient/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/staffgroup")]
        [InlineData("v4.0/accessgroup")]
        [InlineData("v4.0/externalauthenticationprovider")]
        [InlineData("v4.0/configuration")]
        [InlineData("v4.0/patientshortlistcriteria/default")]
        [InlineData("v4.0/cameranetwork")]
        [InlineData("v4.0/star2timers")]
        [InlineData("v4.0/emailconfiguration")]
        [InlineData("v4.0/emailtemplate")]
        [InlineData("v4.0/emailstatistics?from=2024-01-01&to=2024-02-01")]
        [InlineData("v4.0/reporttemplate")]
        [InlineData("v4.0/customfile/report-cover")]
        [InlineData("v4.0/applicationconfig")]
        [InlineData("v4.0/viewlog?objectId=5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        public async Task An_admin_read_reaches_SQL_Server(string uri)
        {
            // Every right and a clinical staff type, so authorisation cannot be what stops the
            // request.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, uri, AllRights.Concat(new[] { StaffUser, Clinical }).ToArray()));

            await AssertEndsInSqlServersConnectionError(response);
        }

        [Theory]
        [InlineData("v4.0/patient/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/wound?patientId=5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/wound-baseline?patientId=5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/anatomy")]
        [InlineData("v4.0/encounter/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/order/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/order?filterType=Patient&patientId=5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/message/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/attributeset/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/assessment/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/assessmenttype")]
        [InlineData("v4.0/attributefile/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/dataarchive")]
        [InlineData("v4.0/assessmentreport/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/image/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1/details")]
        [InlineData("v4.0/progressnote?patientId=5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1")]
        [InlineData("v4.0/timelinesummary/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1?definitionVersion=1")]
        public async Task A_clinical_read_reaches_SQL_Server(string uri)
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, uri, AllRights.Concat(new[] { StaffUser, Clinical }).ToArray()));

            await AssertEndsInSqlServersConnectionError(response);
        }

        /// <summary>
        /// This endpoint turns a data-access failure into 400 rather than 500, so the shared
        /// SqlException check does not apply.
        /// </summary>
        [Fact]
        public async Task Assessment_definitions_answer_400_when_the_data_access_fails()
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, "v4.0/assessmentdefinitions/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1", AllRights.Concat(new[] { StaffUser, Clinical }).ToArray()));

            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        /// <summary>
        /// Refused with 403 despite every right, so the refusal comes from the licence check and
        /// not from the rights.
        /// </summary>
        [Fact]
        public async Task E_mail_recipients_are_refused_while_no_licence_grants_the_feature()
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, "v4.0/emailrecipient", AllRights.Concat(new[] { StaffUser, Clinical }).ToArray()));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        /// <summary>
        /// Signed in but with no rights claim: the request must stop at 403 before any SQL is
        /// attempted.
        /// </summary>
        [Fact]
        public async Task A_signed_in_caller_without_the_right_is_refused_before_the_data_access()
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, "v4.0/unit/unitcount", StaffUser));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        [Fact]
        public async Task A_caller_who_may_only_view_units_is_refused_a_unit_delete()
        {
            // Signed in with a UnitRights value. The delete must still be refused with 403 rather
            // than reach SQL Server.
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Delete, "v4.0/unit/5d0e8c59-56ad-4c54-8a9e-24a1b5b7d3f1", StaffUser, "UnitRights=16"));

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }

        /// <summary>
        /// Checks both status and body. A 500 without SqlException could come from some other
        /// fault, such as a missing registration.
        /// </summary>
        internal static async Task AssertEndsInSqlServersConnectionError(HttpResponseMessage response)
        {
            var body = await response.Content.ReadAsStringAsync();
            // The failure message is cut to 600 characters. Math.Min keeps Substring within a
            // shorter body.
            Assert.True(response.StatusCode == HttpStatusCode.InternalServerError && body.Contains("SqlException"), $"{(int)response.StatusCode}: {body.Substring(0, Math.Min(body.Length, 600))}");
        }
    }
}
