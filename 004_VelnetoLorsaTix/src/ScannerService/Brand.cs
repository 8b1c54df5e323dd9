namespace Velneto.LorsaTix.ScannerService {

	/// <summary>
	/// Defines the name of the service that is installed for this brand
	/// </summary>
	public static class Brand
	{
		/// <summary>
		/// The company, e.g., "Your Company"
		/// </summary>
		public static string CompanyName
		{
			get
			{
				// Every brand value except the display name and description is read from
				// OS.OsCfg.Brand on each access, not cached here.
				return OS.OsCfg.Brand.CompanyName;
			}
		}

		/// <summary>
		/// The MFG/Company directory, e.g., "MFG/YourMFG", "YourMFG"
		/// </summary>
		public static string MfgDir
		{
			get
			{
				return OS.OsCfg.Brand.CompanyNameShort;
			}
		}

		/// <summary>
		/// The name of the service, e.g., "YourScannerService"
		/// </summary>
		public static string ServiceName
		{
			get
			{
				return OS.OsCfg.Brand.ScannerServiceName;
			}
		}

		/// <summary>
		/// The display name of the service, e.g., "Your Company Scanner Service"
		/// </summary>
		public static string ServiceDisplayName
		{
			get
			{
				// The display name is always the company name followed by " Scanner Service", so
				// it changes with the brand configuration.
				return CompanyName + " " + "Scanner Service";
			}
		}

		/// <summary>
		/// The description of the service, e.g., "Supports your Your Company scanner. Based on the features of your scanner, this service will monitor USB ports and/or the network for scanner connectivity, as well as button presses. If this service is not running, your computer will not recognize your scanner."
		/// </summary>
		public static string ServiceDescription
		{
			get
			{
				// The company name is inserted once into fixed text; nothing else in the
				// description depends on the brand.
				return "Supports your " + CompanyName + " scanner. Based on the features of your scanner, this service will monitor USB ports and/or the network for scanner connectivity, as well as button presses. If this service is not running, your computer will not recognize your scanner.";
			}
		}

	} // class

} // namespace
