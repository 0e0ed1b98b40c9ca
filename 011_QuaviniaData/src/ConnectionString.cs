/*
 * Wraps a connection string and classifies it as SQL Server or Access by its provider text.
 */
using System;
using System.Xml.Serialization;

namespace Quavinia.Data {
    [Serializable]
    public class ConnectionString {
        public const string SqlServerProviderString = "provider=sqloledb";

        string _Value;

        public ConnectionString() { }

			public ConnectionString(string value) {
				this.Value = value;
			}

        public string Value {
            get { return _Value; }
            private set { _Value = value; }
        }


        string _NotSecuredAccessValue;

        public string NotSecuredAccessValue {
            get { return _NotSecuredAccessValue; }
            set { _NotSecuredAccessValue = value; }
        }
        
	/// <summary>
	/// Value must be set first, since IndexOf on a null Value throws; the provider text is found
	/// anywhere in the string, ignoring case.
	/// </summary>
	public bool IsSqlServer { 
            get { return Value.IndexOf (SqlServerProviderString, StringComparison.OrdinalIgnoreCase) != -1; }
	}

        public bool IsAccess {
            // Any string without the SQL Server provider text counts as Access.
            get { return !IsSqlServer; }
        }
    }
}
