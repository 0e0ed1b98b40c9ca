using System;
using System.Collections.Generic;

namespace DICOMLib
{
    class ValueRepresentation
    {
        /// <summary>
        /// Value Representation Type - normally a two Character ID
        /// 
        /// </summary>
        /// <remarks></remarks>
        public string VR;
        /// <summary>
        /// Descriptive Name of the Value Representation
        /// </summary>
        /// <remarks></remarks>
        public string Name;
        /// <summary>
        /// Mininum number of Bytes required for this VR
        /// </summary>
        /// <remarks></remarks>
        public short LengthMin;
        /// <summary>
        /// Maximum number of Bytes
        /// </summary>
        /// <remarks></remarks>
        public short LengthMax;
        /// <summary>
        /// Padding Character used for if the ActualLength is odd.  padding
        /// character is Null or Space Character
        /// </summary>
        /// <remarks></remarks>
        public byte PaddingChar;
        /// <summary>
        /// The Corresponding Common Language Runtime data types for 
        /// conversion.  The value Data will not be a byte array for .NET - but the 
        /// corresponding type
        /// </summary>
        /// <remarks></remarks>
        public Dictionary<string,Type> CSTypes;
        /// <summary>
        /// The Corresponding Common Language Runtime data types for 
        /// conversion.  The value Data will not be a byte array for .NET - but the 
        /// corresponding type
        /// </summary>
        /// <remarks></remarks>
        public Dictionary<string,Type> CSMainTypes;

        private string _csType;
        private string _csMainType;

        public string CSMainType
        {
            get { return _csMainType; }
            set
            {
                _csMainType = value;
                Type sType;
                string[] MultiCSTypes;
                int I, J;
                MultiCSTypes = _csMainType.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                J = MultiCSTypes.Length;
                if (J > 0)
                {
                    for (I = 0; I < J; I++)
                    {
                        if (MultiCSTypes[I].Substring(0, 1).ToUpper() == "U")
                        {
                            sType = Type.GetType("System." + MultiCSTypes[I].Substring(0, 2).ToUpper() + MultiCSTypes[I].Substring(2).ToLower());
                        }
                        else
                        {
                            sType = Type.GetType("System." + MultiCSTypes[I].Substring(0, 1).ToUpper() + MultiCSTypes[I].Substring(1).ToLower());
                        }
                        this.CSMainTypes.Add(sType.FullName, sType);
                    }
                }
            }
        }

        public string CSType
        {
            get
            {
                return _csType;
            }
            set
            {
                _csType = value;
                Type sType;
                string[] MultiCSTypes;
                int I, J;
                MultiCSTypes = _csType.Split(new string[] { ";" },StringSplitOptions.RemoveEmptyEntries);
                J = MultiCSTypes.Length;
                if (J > 0)
                {
                    for (I = 0; I < J; I++)
                    {
                        if (MultiCSTypes[I].Substring(0, 1).ToUpper() == "U")
                        {
                            sType = Type.GetType("System." + MultiCSTypes[I].Substring(0, 2).ToUpper() + MultiCSTypes[I].Substring(2).ToLower());
                        }
                        else
                        {
                            sType = Type.GetType("System." + MultiCSTypes[I].Substring(0, 1).ToUpper() + MultiCSTypes[I].Substring(1).ToLower());
                        }
                        this.CSTypes.Add(sType.FullName, sType);
                    }
                }
            }
        }

        public bool CheckType(Type type)
        {
            return (CSTypes.ContainsKey(type.FullName));
        }

        public bool CheckMainType(Type mainType)
        {
            return (CSMainTypes.ContainsKey(mainType.FullName));
        }

        public ValueRepresentation()
        {
            CSTypes = new Dictionary<string, Type>();
            CSMainTypes = new Dictionary<string, Type>();
        }
        
    }
}
