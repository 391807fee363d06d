using System;

namespace SOLNOTEC.SDK.Platform
{
    /// <summary>
    /// A functional key paired with the name of the object to create for it.
    /// </summary>
    public class PlatformPair
    {
        /// <summary>
        /// Constructor with setup
        /// </summary>
        public PlatformPair(string key, string objectName)
        {
            // Store
            Key = key;
            Object = objectName;
        }

        /// <summary>
        /// Functional Key
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Object to create
        /// </summary>
        public string Object { get; set; }

        /// <summary>
        /// Create Paired Object for Dynamic Construction
        /// </summary>
        public static object CreatePairedObject(string domain, CPLLCSDKPlatform owner, SOLNOTEC.BaseClass.SOLNOTECBaseDevice device, Boolean testing = false)
        {
            // Type
            string typename = "SOLNOTEC.SDK.Platform.CPLLCSDKPaired" + domain;

            // Type
            Type type = Type.GetType(typename);

            // Check
            if (type != null)
                return Activator.CreateInstance(type, new object[]
                {
                    owner, device, testing
                });

            // Search Assemblies
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Type.GetType with no assembly name only looks in the calling assembly and
                // mscorlib, so every loaded assembly is searched and the first match wins. For
                // example, domain "Fan" looks for SOLNOTEC.SDK.Platform.CPLLCSDKPairedFan. The
                // type needs a (owner, device, testing) constructor, or Activator throws. If no
                // assembly has it, null is returned.
                if ((type = assembly.GetType(typename)) != null)
                    break;
            }

            // Determine if type is valid
            if (type != null)
            {
                // Return Object
                return Activator.CreateInstance(type, new object[]
                {
                    owner, device, testing
                });
            }

            // Return
            return null;
        }
    }
}
