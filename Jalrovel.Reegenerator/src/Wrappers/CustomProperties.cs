/*
 * Reads and writes named string values through a project's IVsBuildPropertyStorage, either as
 * project properties in the project file or as attributes of the one item given by itemId. Every
 * read and write goes straight to the storage and is judged by its HRESULT, where zero means
 * success and any other value a missing value or a failed write.
 */
namespace Jalrovel.Reegenerator.Wrappers
{
    using System;
    using System.Collections.Generic;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Named string values kept in the project file: properties of a project, or metadata of one of its items, read
    /// and written through the project's IVsBuildPropertyStorage.
    /// </summary>
    public class CustomProperties
    {
        /// <summary>
        /// Project properties are read from and written to the project file itself, with no
        /// configuration name.
        /// </summary>
        private const uint ProjectFileStorage = (uint)_PersistStorageType.PST_PROJECT_FILE;

        private readonly IVsBuildPropertyStorage storage;
        private readonly uint itemId;
        private readonly bool isItem;

        internal CustomProperties(IVsBuildPropertyStorage storage, uint itemId, bool isItem)
        {
            // Refused at construction, so no later call meets a null storage.
            if (storage == null)
            {
                throw new NotSupportedException("The project cannot keep custom properties.");
            }
            this.storage = storage;
            this.itemId = itemId;
            this.isItem = isItem;
        }

        public bool ContainsKey(string name)
        {
            string value;
            return TryGetValue(name, out value);
        }

        public bool TryGetValue(string name, out string value)
        {
            int hr = isItem
                ? storage.GetItemAttribute(itemId, name, out value)
                : storage.GetPropertyValue(name, null, ProjectFileStorage, out value);
            // A failed call and an unset value are treated alike: not found.
            if (hr != 0 || value == null)
            {
                value = null;
                return false;
            }
            return true;
        }

        public string this[string name]
        {
            get
            {
                string value;
                if (!TryGetValue(name, out value))
                {
                    throw new KeyNotFoundException(string.Format("The custom property {0} is not set.", name));
                }
                return value;
            }
            set
            {
                // The value is written without reading first; a non-zero HRESULT throws.
                int hr = isItem
                    ? storage.SetItemAttribute(itemId, name, value)
                    : storage.SetPropertyValue(name, null, ProjectFileStorage, value);
                if (hr != 0)
                {
                    throw new InvalidOperationException(string.Format("The custom property {0} cannot be written.", name));
                }
            }
        }

        /// <summary> Sets a property that is not set yet. </summary>
        public void Add(string name, string value)
        {
            if (ContainsKey(name))
            {
                throw new ArgumentException(string.Format("The custom property {0} is already set.", name));
            }
            this[name] = value;
        }

        /// <summary> Removes the property; true if it was set. </summary>
        public bool Remove(string name)
        {
            if (!ContainsKey(name))
            {
                return false;
            }
            // An item attribute is removed by setting it to null, a project property through
            // RemoveProperty; false also comes back when that call fails.
            int hr = isItem
                ? storage.SetItemAttribute(itemId, name, null)
                : storage.RemoveProperty(name, null, ProjectFileStorage);
            return hr == 0;
        }
    }
}
