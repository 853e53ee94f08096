/*
 * Marks a field or property for Domain member scanning, optionally carrying an arbitrary Name
 * object.
 */
using System;

namespace Melvezo {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DomainSetupAttribute : Attribute {
        public object Name;       // Domain 구분 정보

        public DomainSetupAttribute() {
        }

        public DomainSetupAttribute(object name) {
            Name = name;
        }
    }
}
