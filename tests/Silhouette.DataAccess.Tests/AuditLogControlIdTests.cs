using Silhouette.AuditLog;
using Xunit;

namespace Silhouette.DataAccess.Tests
{
    public class AuditLogControlIdTests
    {
        [Fact]
        public void ControlIdIsFixedPerTypeAndPropertyAndMatchesTheNamedConstants()
        {
            Assert.Equal(AuditLogControlId.Get("Patient", "unitFk"), AuditLogControlId.Get("Patient", "unitFk"));
            // The property name is compared with its casing, so unitFk and unitfk give different
            // ids.
            Assert.NotEqual(AuditLogControlId.Get("Patient", "unitFk"), AuditLogControlId.Get("Patient", "unitfk"));
            Assert.NotEqual(AuditLogControlId.Get("Patient", "id"), AuditLogControlId.Get("Unit", "id"));
            Assert.Equal(AuditLogControlId.Get("Patient", "unitFk"), AuditLogControlIds.Patient.UnitFk);
            // The high four bits of byte 7 of Guid.ToByteArray hold the UUID version; 5 is the
            // name-based, SHA-1 version.
            Assert.Equal(5, AuditLogControlIds.Patient.UnitFk.ToByteArray()[7] >> 4);
        }
    }
}
