/*
 * Builds a ClinicalExportUnitFilter over faked staff-user and unit repositories and checks how it
 * narrows a requested unit list for one user. The staff-user fake controls the answer to the
 * all-units question. The unit fake fixes which units the user may see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using Silhouette.Api.ClinicalExport;
using Silhouette.DataAccess.Domain;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Repositories;
using Xunit;

namespace Silhouette.Api.Tests
{
    /// <summary>
    /// A clinical export covers only the units its user may see clinically.
    /// </summary>
    public class ClinicalExportUnitFilterTests
    {
        private static readonly Guid StaffUserId = Guid.NewGuid();
        private static readonly Guid Ward = Guid.NewGuid();
        private static readonly Guid Clinic = Guid.NewGuid();
        private static readonly Guid OtherSite = Guid.NewGuid();

        [Fact]
        public void Requested_units_are_cut_to_those_the_user_sees_and_no_request_means_all_of_them()
        {
            // The user lacks access to all units and may see Ward and Clinic, but not OtherSite.
            var filter = new ClinicalExportUnitFilter(StaffUsers(allUnits: false), Units(Ward, Clinic));

            // Requesting Ward and OtherSite keeps only Ward, the overlap with the visible units.
            var requested = filter.FilterUnits(StaffUserId, new[] { Ward, OtherSite });
            var unrequested = filter.FilterUnits(StaffUserId, Array.Empty<Guid>());

            Assert.False(requested.AllUnits);
            Assert.Equal(new[] { Ward }, requested.UnitIds);
            Assert.False(unrequested.AllUnits);
            // An empty request gives every visible unit. Ordering Ward first makes the comparison
            // independent of the order the filter returns them in.
            Assert.Equal(new[] { Ward, Clinic }, unrequested.UnitIds.OrderBy(id => id == Ward ? 0 : 1));
        }

        [Fact]
        public void A_user_with_access_to_all_units_is_not_filtered()
        {
            var filter = new ClinicalExportUnitFilter(StaffUsers(allUnits: true), Units(Ward));

            // With access to all units, the result is flagged AllUnits even when no request is
            // given at all (null).
            Assert.True(filter.FilterUnits(StaffUserId, null).AllUnits);
        }

        [Fact]
        public void An_unknown_user_is_refused()
        {
            // Every call on this staff-user fake answers null, so the user lookup finds nobody.
            var filter = new ClinicalExportUnitFilter(Fake<IStaffUserRepository>(invocation => null), Units(Ward));

            Assert.Throws<InvalidOperationException>(() => filter.FilterUnits(StaffUserId, null));
        }

        /// <summary>
        /// Every call other than HasClinicalAccessToAllUnits, such as a user lookup, gets a
        /// StaffUser built without running its constructor, so the user counts as found.
        /// </summary>
        private static IStaffUserRepository StaffUsers(bool allUnits) => Fake<IStaffUserRepository>(invocation =>
            invocation.Method.Name == nameof(IStaffUserRepository.HasClinicalAccessToAllUnits)
                ? (object)allUnits
                : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(StaffUser)));

        /// <summary>
        /// Every call on the unit fake answers the same list of units, loaded from rows that hold
        /// only the given ids.
        /// </summary>
        private static IUnitRepository Units(params Guid[] visible) => Fake<IUnitRepository>(invocation =>
            (IReadOnlyList<Unit>)visible.Select(id => Unit.Load(new Unit_rowdata { id = id })).ToArray());

        /// <summary>
        /// Each fake is a new interface proxy that routes every call to the given function through
        /// Answer.
        /// </summary>
        private static T Fake<T>(Func<IInvocation, object> answer) where T : class
            => new ProxyGenerator().CreateInterfaceProxyWithoutTarget<T>(new Answer(answer));
    }
}
