namespace PelsaLio.InetSuite
{
	using System.ComponentModel;

	/// <summary>
	/// Specifies the configuration for an S/MIME-formatted body.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class SMimeConfig
	{
		/// <summary>
		/// Each pair is indexed by (int)SMimeVersion. The enum's values must therefore stay 0 and
		/// 1, or the lookups below go out of range.
		/// </summary>
		private static string[] md5 = new string[] { "md5", "md5" };
		private static string[] sha1 = new string[] { "sha1", "sha-1" };
		private static string[] sha256 = new string[] { "sha256", "sha-256" };
		private static string[] sha384 = new string[] { "sha384", "sha-384" };
		private static string[] sha512 = new string[] { "sha512", "sha-512" };

		private SMimeMessage owner;
		private SMimeVersion smimeVersion;
		private string signAlgorithmName;
		private string signAlgorithm;
		private string encryptAlgorithm;

		private void Update()
		{
			this.owner.Update();
		}

		private void UpdateSignAlgorithmName()
		{
			signAlgorithmName = GetAlgorithmName(signAlgorithm);
		}

		private string GetAlgorithmName(string algorithm)
		{
			// Both the RSA-with-digest OID and the bare digest OID map to the same name. Any other
			// OID gives "unknown".
			if (algorithm == "1.2.840.113549.1.1.4")
			{
				return md5[(int)smimeVersion];
			}

			if (algorithm == "1.2.840.113549.1.1.5")
			{
				return sha1[(int)smimeVersion];
			}

			if (algorithm == "1.2.840.113549.1.1.11" || algorithm == "2.16.840.1.101.3.4.2.1")
			{
				return sha256[(int)smimeVersion];
			}

			if (algorithm == "1.2.840.113549.1.1.12" || algorithm == "2.16.840.1.101.3.4.2.2")
			{
				return sha384[(int)smimeVersion];
			}

			if (algorithm == "1.2.840.113549.1.1.13" || algorithm == "2.16.840.1.101.3.4.2.3")
			{
				return sha512[(int)smimeVersion];
			}

			return "unknown";
		}

		/// <summary>
		/// Initializes a new instance of the <b>SMimeConfig</b> class.
		/// </summary>
		public SMimeConfig(SMimeMessage owner)
		{
			this.owner = owner;
			this.smimeVersion = SMimeVersion.SMime32;
			this.signAlgorithm = "2.16.840.1.101.3.4.2.3";
			this.encryptAlgorithm = "2.16.840.1.101.3.4.1.42";
			UpdateSignAlgorithmName();
		}

		/// <summary>
		/// Gets or sets the version of the S/MIME protocol. The default value is <b>SMime32</b>
		/// </summary>
		[DefaultValue(SMimeVersion.SMime32)]
		public SMimeVersion SMimeVersion
		{
			get { return this.smimeVersion; }
			set
			{
				if (this.smimeVersion != value)
				{
					this.smimeVersion = value;
					// While the owner is inside an update block, the name is not derived again, so
					// a name set explicitly during the batch is kept.
					if (this.owner.UpdateCount == 0)
					{
						UpdateSignAlgorithmName();
					}
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of an algorithm used to sign the message. The default value is "sha-512".
		/// </summary>
		[DefaultValue("sha-512")]
		public string SignAlgorithmName
		{
			get { return this.signAlgorithmName; }
			set
			{
				if (signAlgorithmName != value)
				{
					// Setting the name does not change SignAlgorithm, so the two can disagree
					// until SignAlgorithm or SMimeVersion is assigned again outside an update
					// block.
					signAlgorithmName = value;
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the algorithm used to sign the message. The default value is "2.16.840.1.101.3.4.2.3" (SHA 512).
		/// </summary>
		[DefaultValue("2.16.840.1.101.3.4.2.3")]
		public string SignAlgorithm
		{
			get { return this.signAlgorithm; }
			set
			{
				if (this.signAlgorithm != value)
				{
					this.signAlgorithm = value;
					if (this.owner.UpdateCount == 0)
					{
						UpdateSignAlgorithmName();
					}
					Update();
				}
			}
		}

		/// <summary>
		/// Gets or sets the algorithm used to encrypt the message. The default value is "2.16.840.1.101.3.4.1.42" (aes-256-cbc AES).
		/// </summary>
		[DefaultValue("2.16.840.1.101.3.4.1.42")]
		public string EncryptAlgorithm
		{
			get { return this.encryptAlgorithm; }
			set
			{
				if (this.encryptAlgorithm != value)
				{
					this.encryptAlgorithm = value;
					Update();
				}
			}
		}
	}
}
