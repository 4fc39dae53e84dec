using System.Collections.Generic;
using Silhouette.DataAccess.Domain.RowClasses;
using Silhouette.DataAccess.Framework;

namespace Silhouette.DataAccess.Domain.Interfaces
{
	/// <summary>
	/// Data-access contract for authentication certificate rows. GetActive returns a single
	/// certificate, while GetCurrent may return several.
	/// </summary>
	public interface IAuthenticationCertificate_dataAccess : IDataAccessBase<AuthenticationCertificate_rowdata>
	{

        /// <summary>
        /// Gets the active certificate.
        /// </summary>
        AuthenticationCertificate_rowdata GetActive();

		/// <summary>
		/// Gets a list of all current authentication certificates
		/// </summary>
		IReadOnlyList<AuthenticationCertificate_rowdata> GetCurrent();

		/// <summary>
		/// Returns the certificates in the given state.
		/// </summary>
		IReadOnlyList<AuthenticationCertificate_rowdata> GetByState(CertificateState state);
	}
}
