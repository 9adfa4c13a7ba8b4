using System.Net;
using JalvaRa.Network;

namespace MeldaRix.Client.Windows.Umt.Core.Services
{
	/// <summary>
	/// This service takes care of managing the IWebProxy configuration so that it will be used when necesary.
	/// </summary>
	public interface IProxyService
	{
		string DefaultProxyExportFilePath { get; }

		IWebProxy Proxy { get; }

		/// <summary>
		/// A null path or protector leaves the choice to the service, with
		/// DefaultProxyExportFilePath as the path it exposes.
		/// </summary>
		void ExportProxySettings(
			ProxyConfiguration proxyConfig,
			string filepath = null,
			ProtectedDataProvider protector = null);

		void ImportProxy();

		ProxyConfiguration ImportProxySettings(
			string filepath = null,
			ProtectedDataProvider protector = null);

		bool ProxyExportFileExists(string filepath = null);

		/// <summary>
		/// Called with no argument, it passes null as the new proxy.
		/// </summary>
		void SetProxy(IWebProxy newProxy = null);
	}
}
