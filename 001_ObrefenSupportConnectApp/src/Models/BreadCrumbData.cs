namespace Obrefen.Support.ConnectApp.Models
{
    /// <summary>
    /// Contains data for customer application.
    /// </summary>
    public class BreadCrumbData
    {
        /// <summary>
        /// Gets or sets the user name.
        /// </summary>
        /// <value>The user name null.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets email.
        /// </summary>
        /// <value>The email null.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets language.
        /// </summary>
        /// <value>The language null.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets country.
        /// </summary>
        /// <value>The country null.</value>
        public string Country { get; set; }

        /// <summary>
        /// Gets or sets first name.
        /// </summary>
        /// <value>The first name null.</value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets last name.
        /// </summary>
        /// <value>The last name null.</value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets phone number.
        /// </summary>
        /// <value>The phone number null.</value>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets device model.
        /// </summary>
        /// <value>The device null.</value>
        public string Device { get; set; }

        /// <summary>
        /// Gets or sets device model.
        /// </summary>
        /// <value>The device null.</value>
        public string DeviceModel { get; set; }

        /// <summary>
        /// Gets or sets platform.
        /// </summary>
        /// <value> null.</value>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets manufacturer of device.
        /// </summary>
        /// <value>The manufacturer null.</value>
        public string Manufacturer { get; set; }

        /// <summary>
        /// Gets or sets os language familiar.
        /// </summary>
        /// <value>The os language null.</value>
        public string OsLanguage { get; set; }

        /// <summary>
        /// Gets or sets OS country.
        /// </summary>
        /// <value>The os country null.</value>
        public string OsCountry { get; set; }
    }
}
