/*
 * Data shapes for an estimate from the server and its photos held in memory, plus the interface
 * each target system implements to take them.
 */
using System.Collections.Generic;
using System.IO;

namespace DorneRen.Common
{
    /// <summary> An estimate as the company server sends it </summary>
    public class Estimate
    {
        public string Id;
        /// <summary>
        /// These start empty rather than null, so a new Estimate can be looped over or compared at
        /// once.
        /// </summary>
        public string[] PhotoUrls = new string[0];
        public string CarReg = "";
        public string JobNum = "";
        public List<MetaType> MetaData = new List<MetaType>();
        public string Notes;
        public string Country;
        public VehicleData VehicleData;
    }

    public class VehicleData
    {
        public string Make;
        public string Model;
        public string Color;
    }

    public class MetaType
    {
        public string Name;
        public string Value;

        public override string ToString()
        {
            // Returns only the value, so printing a MetaType shows it without its name.
            return Value;
        }
    }

    public class PhotoObject
    {
        public string MediaName;
        public MemoryStream Data;
        /// <summary>
        /// MiscIntegrator writes each photo as a number, a dot and Ext, so Ext "jpg" gives
        /// 0001.jpg.
        /// </summary>
        public string Ext;
    }

    public enum Country
    {
        Nz,
        Au,
        Uk
    }

    /// <summary> An estimating system that takes the photos of an estimate </summary>
    public interface IBatchSystem
    {
        bool IsEnabled();

        string GetName();

        void HandleEstimate(List<PhotoObject> photos, Estimate est);
    }
}
