namespace Jalrovel.Reegenerator.Generators
{
    /// <summary>
    /// A registration: an email address and a serial number. The key scheme that would validate a pair is not part of
    /// this build, so no pair is registered.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseInfo(string emailAddress, string serialNumber)
        {
            EmailAddress = emailAddress;
            SerialNumber = serialNumber;
        }

        public string EmailAddress { get; private set; }

        public string SerialNumber { get; private set; }

        /// <summary> Whether the pair is a valid registration: never, in this build. </summary>
        public bool IsRegistered
        {
            get { return false; }
        }

        /// <summary> The number of licences the registration holds; none when not registered. </summary>
        public ushort? LicensesNo
        {
            get { return null; }
        }
    }
}
