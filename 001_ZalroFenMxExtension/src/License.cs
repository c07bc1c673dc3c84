using System;
using ZalroFen.Shared;

namespace ZalroFen.MxExtension
{
    /// <summary>
	/// Represents state a license key may have.
	/// </summary>
    enum LicenseStatus
	{
		/// <summary>
		/// Licensing has not been activated.
		/// </summary>
		NotChecked,
		/// <summary>
		/// License validator was not installed.
		/// </summary>
		NotInstalled,
		/// <summary>
		/// License is valid and has not expired.
		/// </summary>
		Valid,
		/// <summary>
		/// License key was not found or has expired.
		/// </summary>
		Invalid
	}

    /// <summary>
    /// Checks the licence by creating the COM validator registered under ValidatorCLSID. Status
    /// stays NotChecked until Validate is called.
    /// </summary>
    class License
    {
        private LicenseStatus _status;
        private const string ValidatorCLSID = "{2C00AE03-7E4A-4A07-BB21-D1D8C484CE72}";

        public License()
        {
            _status = LicenseStatus.NotChecked;
        }

        public LicenseStatus Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Returns NotInstalled when the CLSID is not registered or the created object is null. Any
        /// exception while creating or calling the validator, including an IsValid that is not a
        /// bool, is reported as Invalid.
        /// </summary>
        public LicenseStatus Validate()
        {
            Type licenseValidatorType;
            licenseValidatorType = Type.GetTypeFromCLSID(new Guid(ValidatorCLSID));
            if (licenseValidatorType == null)
                _status = LicenseStatus.NotInstalled;
            else
            {
                try
                {
                    ObjectWrapper licenseValidator = new ObjectWrapper(Activator.CreateInstance(licenseValidatorType));
                    if (licenseValidator.Null)
                        _status = LicenseStatus.NotInstalled;
                    else
                    {
                        licenseValidator.ExecuteMethod("Validate");
                        if ((bool)licenseValidator.GetProperty("IsValid"))
                            _status = LicenseStatus.Valid;
                        else
                            _status = LicenseStatus.Invalid;
                    }
                }
                catch(Exception)
                {
                    _status = LicenseStatus.Invalid;
                }
            }
            
            return _status;
        }
    }
}
