using System.Net.Security;

namespace AcsCore.VapixMediaStreaming
{
	/// <summary>
	/// Holds the connection details for one camera video source; every stream built from it reads
	/// these values when the filter chain is created.
	/// </summary>
	public class TelvonexCamera
	{
		/// <summary>
		/// Uses plain HTTP with no certificate callback, so the port given here is always treated
		/// as an HTTP port.
		/// </summary>
		public TelvonexCamera(string address, int videoSource, int httpPort, int? firmwareGeneration, string userName, string password, string interfaceId)
			: this(address, videoSource, httpPort, firmwareGeneration, userName, password, interfaceId, SchemaMode.Http, null)
		{
		}

		/// <summary>
		/// The port is stored as HttpPort even when the schema is HTTPS, so it must match the
		/// schema chosen.
		/// </summary>
		public TelvonexCamera(string address, int videoSource, int port, int? firmwareGeneration, string userName, string password, string interfaceId, SchemaMode schema, RemoteCertificateValidationCallback remoteCertificateValidationCallback)
		{
			Address = address;
			VideoSource = videoSource;
			HttpPort = port;
			FirmwareGeneration = firmwareGeneration;
			UserName = userName;
			Password = password;
			InterfaceId = interfaceId;
			Schema = schema;
			RemoteCertificateValidationCallback = remoteCertificateValidationCallback;
		}

		/// <summary>
		/// Gets or sets the IP address or hostname of the camera.
		/// </summary>
		/// <value>
		/// The IP address or hostname of the camera.
		/// </value>
		public string Address { get; set; }

		/// <summary>
		/// Gets or sets the HTTP port.
		/// </summary>
		/// <value>
		/// The HTTP port.
		/// </value>
		public int HttpPort { get; set; }

		/// <summary>
		/// Gets or sets the video source of the camera.
		/// </summary>
		/// <value>
		/// The video source of the camera.
		/// </value>
		public int VideoSource { get; set; }

		/// <summary>
		/// Gets or sets the user name.
		/// </summary>
		/// <value>
		/// The user name.
		/// </value>
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>
		/// The password.
		/// </value>
		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the interface id.
		/// </summary>
		/// <value>
		/// The interface id.
		/// </value>
		public string InterfaceId { get; set; }

		/// <summary>
		/// Gets or sets the firmware generation.
		/// </summary>
		/// <value>
		/// The generation.
		/// </value>
		public int? FirmwareGeneration { get; set; }

		/// <summary>
		/// Gets or sets the scheme.
		/// </summary>
		public SchemaMode Schema { get; set; }

		/// <summary>
		/// Gets or sets the remote certificate validation callback.
		/// </summary>
		/// <value>
		/// The remote certificate validation callback.
		/// </value>
		public RemoteCertificateValidationCallback RemoteCertificateValidationCallback { get; set; }

		public string GetSchemaValue()
		{
			// Any value other than Https yields "http", so an unknown schema falls back to plain
			// HTTP.
			return Schema == SchemaMode.Https ? "https" : "http";
		}
	}
}
