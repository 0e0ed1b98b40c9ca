/*
 * Plain holder pairing a VR string with minimum and maximum VM counts.
 */
using System;

namespace DICOMLib
{
    class Parameter
    {
        public string VR;
        public Int16 MinVM;
        public Int16 MaxVM;
    }
}
