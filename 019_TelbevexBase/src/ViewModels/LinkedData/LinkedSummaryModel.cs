/*
 * Turns a wrapped object into the flat data shown on a linked-data summary panel. Build reads the
 * object's id, D, location and type, plus the wrapper's geo text. It substitutes empty strings for
 * nulls and picks labels and visibility flags by the object's B value. WithKedgeType copies a
 * built model with a replacement type label.
 */
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.External;

namespace Telbevex.Base.ViewModels.LinkedData
    {

    public sealed record LinkedSummaryModel(
        bool HasObject,
        string Id,
        string Name,
        string TypeDescription,
        string Type,
        bool TypeVisible,
        string Location,
        bool LocationVisible,
        bool ConnectedToVisible,
        string Component1Name,
        string Component2Name,
        string GeoCoords,
        bool HasGeoCoords)
        {

        /// <summary>
        /// Returns a copy rather than changing this record; the description becomes the label plus
        /// " Details", so "Pump" gives "Pump Details".
        /// </summary>
        public LinkedSummaryModel WithKedgeType(string typeLabel) => this with
            {
            Type = typeLabel,
            TypeVisible = true,
            TypeDescription = typeLabel + " Details"
            };
        }


    public static class LinkedSummaryRules
        {

        public const string NoObjectName = "(no WorldObject)";

        public static LinkedSummaryModel Build(DadObjectWrapper? sw)
            {
            // With no wrapper or no object, returns a placeholder model with HasObject false, id
            // "0" and every flag false.
            if (sw?.Obj == null)
                return new LinkedSummaryModel(
                    false, "0", NoObjectName, string.Empty, string.Empty, false,
                    string.Empty, false, false, string.Empty, string.Empty, string.Empty, false);

            var obj = sw.Obj;
            string id = obj.id.ToString();
            string name = obj.D ?? string.Empty;
            string location = obj.LocationString ?? string.Empty;
            string type = obj.TypeString ?? string.Empty;
            string geo = sw.GeoCoords ?? string.Empty;

            string typeDescription;
            bool typeVisible;
            bool locationVisible = false;
            bool connectedToVisible = false;
            string component1Name = string.Empty;
            string component2Name = string.Empty;

            // Only this branch can show the connected-to names, and only when Block has exactly
            // two entries; the first and second entries fill Component1Name and Component2Name.
            if (obj.B == 10)
                {
                typeDescription = "Connector Details";
                typeVisible = true;
                var blocks = sw.Block;
                if (blocks != null && blocks.Count == 2)
                    {
                    connectedToVisible = true;
                    component1Name = blocks[0].Component_Description ?? string.Empty;
                    component2Name = blocks[1].Component_Description ?? string.Empty;
                    }
                }
            else if (obj.B == 9)
                {
                locationVisible = true;
                typeDescription = "Equipment Details";
                typeVisible = true;
                }
            else if (obj.B == 38)
                {
                locationVisible = true;
                typeDescription = "Document Details";
                typeVisible = false;
                }
            else
                {
                typeDescription = "Details";
                typeVisible = !string.IsNullOrEmpty(type);
                locationVisible = !string.IsNullOrEmpty(location);
                }

            // HasGeoCoords is derived from the geo text, so an empty or null GeoCoords hides it.
            return new LinkedSummaryModel(
                true, id, name, typeDescription, type, typeVisible, location, locationVisible,
                connectedToVisible, component1Name, component2Name, geo, geo.Length > 0);
            }
        }
    }
