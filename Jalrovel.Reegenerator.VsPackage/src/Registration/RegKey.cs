/*
 * Adapts a Win32 registry key to the Visual Studio registration key abstraction, so subkey
 * creation, value writes and closing pass straight to the wrapped key, and each new subkey is
 * wrapped the same way.
 */
using System;
using System.Security.Principal;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;

namespace Jalrovel.Reegenerator.VsPackage.Registration
{
    internal class RegKey : RegistrationAttribute.Key
    {
        private RegistryKey _registryKey;

        internal RegKey(RegistryKey registryKey)
        {
            // Rejecting null here makes a missing key fail at construction, not on a later call.
            if (registryKey == null)
            {
                throw new ArgumentNullException("registryKey");
            }

            this._registryKey = registryKey;
        }

        public override void Close()
        {
            this._registryKey.Close();
        }

        public override RegistrationAttribute.Key CreateSubkey(string name)
        {
            // The subkey gets its own wrapper, which the caller must close separately.
            return new RegKey(this._registryKey.CreateSubKey(name));
        }

        public override void SetValue(string valueName, object value)
        {
            this._registryKey.SetValue(valueName, value);
        }
    }
}
