/*
 * Extends ConfigBase with GUID, which returns a new 32-character hexadecimal GUID without hyphens
 * on each read.
 */
using System;
using incbase;

namespace inc {
    public class Config : ConfigBase {

        /// <summary>
        /// GUID值无-
        /// </summary>
        public static string GUID {
            get {
                return System.Guid.NewGuid().ToString().Replace("-", "");
            }
        }

        public Config() {
        }

    }
}
