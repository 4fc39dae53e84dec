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
        private const string StaffUser = "sub=6f1c2a4e-2b7d-4c55-9d7e-0c1f6b1a7e21";

        private readonly ApiServer api;

        public DataAccessTests(ApiServer api)
        {
            this.api = api;
        }

        [Theory]
        [InlineData("v4.0/externalauthenticationprovider")]
        public async Task An_admin_read_reaches_SQL_Server(string uri)
        {
            var response = await api.Http.SendAsync(ApiServer.Request(HttpMethod.Get, uri, StaffUser));

            await AssertEndsInSqlServersConnectionError(response);
        }

        internal static async Task AssertEndsInSqlServersConnectionError(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            var body = await response.Content.ReadAsStringAsync(); Assert.True(body.Contains("SqlException"), body);
        }
    }
}
