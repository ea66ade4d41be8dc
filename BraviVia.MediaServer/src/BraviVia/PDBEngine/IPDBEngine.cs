using System;
using System.Data;

namespace BraviVia.PDBEngine
{
	/// <summary>
	/// Interface to a PDBEngine.
	/// </summary>
	public interface IPDBEngine
	{
		/// <summary>
		/// Gets a connection to the storage.
		/// </summary>
		IDbConnection Connection
		{
			// The connection may be unusable until Connect has been called; check IsConnected
			// first.
			get;
		}
		
		/// <summary>
		/// Gets the connection string.
		/// </summary>
		string ConnectionString
		{
			get;
		}

		/// <summary>
		/// Gets or sets the command timeout.
		/// </summary>
		TimeSpan Timeout
		{
			// A TimeSpan here; ADO.NET command timeouts are whole seconds, so any fraction of a
			// second has to be rounded.
			get;
			set;
		}

		/// <summary>
		/// Connects to a storage.
		/// </summary>
		void Connect();

		/// <summary>
		/// Disconnects from a storage.
		/// </summary>
		void Disconnect();

		/// <summary>
		/// Gets the connection status.																																			
		/// </summary>
		bool IsConnected
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether a storage exists at a specified location or not.
		/// </summary>
		bool Exists
		{
			// This only reports whether the storage exists. It does not require or open a
			// connection.
			get;
		}

		/// <summary>
		/// Creates a database at a specified location.
		/// </summary>
		void Create(string Admin, string Password);
	}
}
