#region Using directives

using System;
using System.Globalization;
using Microsoft.VisualStudio.Shell;

#endregion

namespace Microsoft.VisualStudio.Shell
{
	/// <summary>
	/// Registers one code generator under Generators\{context}\{keyName}; several instances may sit
	/// on one class, one per language context.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RgenCodeGeneratorRegistrationAttribute : RegistrationAttribute
	{
		#region Fields

		readonly string _contextGuid;
		readonly Type _generatorType;
		readonly Guid _generatorGuid;
		readonly string _generatorDescription;
		string _generatorRegKeyName;
		bool _generatesDesignTimeSource;   // default: false
		bool _generatesSharedDesignTimeSource;   // default: false

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a <see cref="RgenCodeGeneratorRegistrationAttribute"/>
		/// </summary>
		/// <param name="keyName">
		/// The key name for this registration attribute.</param>
		/// <param name="generatorType">
		/// Type of the code generator.</param>
		/// <param name="generatorDescription">
		/// The description of the code generator.</param>
		/// <param name="contextGuid">
		/// The language context GUID, expressed as a string to be used to qualify the registry key.</param>
		/// <exception cref="ArgumentNullException">If <paramref name="keyName"/> is null or empty, or
		/// <paramref name="generatorType"/>, <paramref name="generatorDescription"/> or
		/// <paramref name="contextGuid"/> is null.</exception>
		public RgenCodeGeneratorRegistrationAttribute(string keyName, Type generatorType,
			 string generatorDescription, string contextGuid)
		{
			// keyName must be non-empty because it becomes the last registry path segment; the
			// other arguments only reject null, so an empty description or context is accepted.
			if (string.IsNullOrEmpty(keyName))
				throw new ArgumentNullException("keyName");
			if (generatorType == null)
				throw new ArgumentNullException("generatorType");
			if (generatorDescription == null)
				throw new ArgumentNullException("generatorDescription");
			if (contextGuid == null)
			   throw new ArgumentNullException("contextGuid");

			_contextGuid = contextGuid;
			_generatorType = generatorType;
			_generatorDescription = generatorDescription;
			this._generatorRegKeyName = keyName;
			// The CLSID written at registration comes from the generator type's GUID, so that type
			// needs a stable Guid attribute.
			_generatorGuid = generatorType.GUID;
		}
		#endregion

		#region Properties

		public Type GeneratorType
		{
			get { return _generatorType; }
		}

		public string ContextGuid
		{
			get { return _contextGuid; }
		}

		public Guid GeneratorGuid
		{
			get { return _generatorGuid; }
		}

		// true if this code generator can provide design time code itself
		public bool GeneratesDesignTimeSource
		{
			get { return _generatesDesignTimeSource; }
			set { _generatesDesignTimeSource = value; }
		}

		// true if this code generator can provide shared design time code for the linked document it produce
		public bool GeneratesSharedDesignTimeSource
		{
			get { return _generatesSharedDesignTimeSource; }
			set { _generatesSharedDesignTimeSource = value; }
		}

		public string GeneratorDescription
		{
			get { return _generatorDescription; }
		}

		public string GeneratorRegKeyName
		{
			get { return _generatorRegKeyName; }
			set { _generatorRegKeyName = value; }
		}

		private string GeneratorRegKey
		{
			get
			{
				// Example: context "{ABC}" and key "MyGen" give Generators\{ABC}\MyGen; culture is
				// fixed so the path never varies by locale.
				return string.Format(CultureInfo.InvariantCulture, @"Generators\{0}\{1}", ContextGuid, GeneratorRegKeyName);
			}
		}

		#endregion

		#region RegistrationAttribute overrides

		public override void Register(RegistrationAttribute.RegistrationContext context)
		{
			using (Key subkey = context.CreateKey(GeneratorRegKey))
			{
				// The empty value name sets the key's default value, which holds the description.
				subkey.SetValue("", GeneratorDescription);
				subkey.SetValue("CLSID", GeneratorGuid.ToString("B"));
				// The design-time flags are written only when true; a false flag leaves no value
				// rather than writing 0.
				if (GeneratesDesignTimeSource)
				{
					subkey.SetValue("GeneratesDesignTimeSource", 1);
				}
				if (GeneratesSharedDesignTimeSource)
				{
					subkey.SetValue("GeneratesSharedDesignTimeSource", 1);
				}
			}
		}

		public override void Unregister(RegistrationAttribute.RegistrationContext context)
		{
			// Removes the whole key built from the same path used in Register, so changing the key
			// name between register and unregister leaves the old key behind.
			context.RemoveKey(GeneratorRegKey);
		}

		#endregion
	}
}
