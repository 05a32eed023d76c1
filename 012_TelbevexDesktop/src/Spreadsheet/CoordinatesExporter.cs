/*
 * Exports the map coordinates of a list of activities to a KML file in the temp directory, then
 * opens that file with its default Windows handler. GenerateKMLFile drives the flow.
 * GetCoordsForActivities fully loads each activity and collects (owner, attribute, coordinate
 * text) tuples through GetCoordsFromActivity. MapActivities then writes one Placemark per usable
 * tuple, using chngOrd to reorder the coordinate parts. Failures are shown to the user through
 * Display.Notify and turned into a false result rather than thrown.
 */
using System.Xml;
using Telbevex.Base.CompositeObjects;
using Telbevex.Base.Objects;
using Telbevex.WpfInterop;

namespace Telbevex.Desktop.Spreadsheet;

internal static class CoordinatesExporter
{

    public static async Task<bool> GenerateKMLFile(List<ActivityInstance> ais)
    {
        List<Tuple<object, DataAtt, string>> objsCoords;
        try
        {
            objsCoords = await GetCoordsForActivities(ais);
        }
        catch (Exception ex)
        {
            // Any failure while loading an activity aborts the whole export, before a file is
            // created.
            Display.Notify("Export failed", "Could not load the selected activities: " + ex.Message, Display2.Category.Error);
            return false;
        }

        // Also reached for an empty input list, so an empty selection gets this same message.
        if (objsCoords.Count == 0)
        {
            Display.Notify(@"Oops...",
                           "The selected activity does not have coordinates associated with it",
                           Display2.Category.Error);
            return false;
        }

        string TEMP_FILENAME_PART = @"activity-coords";
        string TEMP_DIR = GeneralContext.dbAE_tempDir;
        // The writer is created before the try so that the finally block can flush and close it.
        // An existing file with the same name is replaced.
        XmlTextWriter writer = new XmlTextWriter(TEMP_DIR + @"\" + TEMP_FILENAME_PART + ".kml", null);
        string kmlFile = TEMP_DIR + @"\" + TEMP_FILENAME_PART + ".kml";
        writer.Formatting = System.Xml.Formatting.Indented;
        try
        {
            writer.WriteStartDocument();
            writer.WriteStartElement("kml");
            writer.WriteAttributeString("xmlns", @"http://www.opengis.net/kml/2.2");
            writer.WriteStartElement("Document");
            writer.WriteElementString("Name", "KML File");

            foreach (var item in objsCoords)
            {
                MapActivities(writer, item);
            }
            writer.WriteEndElement();
            return true;
        }
        catch (Exception e)
        {
            Display.Notify("Error", e.Message, Display2.Category.Error);
            return false;
        }
        finally
        {
            // Runs after either return above, so the file is closed and opened even when writing a
            // placemark failed. Errors from closing or opening are only reported.
            if (TEMP_FILENAME_PART.Length > 0)
            {
                try
                {
                    writer.Flush();
                    writer.Close();
                    Desktop.AppWorkflows.FileOperations.OpenFileOnWindows(kmlFile);
                }
                catch (Exception ex)
                {
                    Display.Notify("Error", ex.Message, Display2.Category.Error);
                }
            }
        }
    }

    public static async Task<List<Tuple<object, DataAtt, string>>> GetCoordsForActivities(List<ActivityInstance> ais)
    {
        List<Tuple<object, DataAtt, string>> results = new List<Tuple<object, DataAtt, string>>();
        foreach (var item in ais)
        {
            // Activities load one at a time in list order, so the placemarks follow the order of
            // the input list.
            ActivityFullyLoaded afl = await Desktop.AppWorkflows.ActivityLoader.Go(item.id, true);
            List<Tuple<object, DataAtt, string>> coords = GetCoordsFromActivity(afl);
            results.AddRange(coords);
        }
        return results;
    }

    private static List<Tuple<object, DataAtt, string>> GetCoordsFromActivity(ActivityFullyLoaded activity)
    {
        List<Tuple<object, DataAtt, string>> results = new List<Tuple<object, DataAtt, string>>();
        // Coordinates on the activity's wrapper come first and are tagged with no attribute.
        if (activity.DadWrapper != null)
            if (activity.DadWrapper.GeoCoords != null)
                if (activity.DadWrapper.GeoCoords.Length > 0)
                    results.Add(new Tuple<object, DataAtt, string>(activity.DadWrapper, null, activity.DadWrapper.GeoCoords));


        bool geoCoordActMap_exists = false;
        // Each GeoCoords attribute with non-empty text adds its own entry, tagged with the
        // activity and that attribute.
        foreach (var item in activity.Activity.InstanceAtts)
        {
            if (item.C == DataAtt.DataTypes.GeoCoords)
            {
                if (item.DataRec != null)
                {
                    string coordStr = item.DataRec.vString();
                    if (coordStr != null)
                        if (coordStr.Length > 0)
                        {
                            geoCoordActMap_exists = true;
                            results.Add(new Tuple<object, DataAtt, string>(activity, item, coordStr));
                        }
                }
            }
        }
        // When the activity has no coordinate attribute of its own but its wrapper has
        // coordinates, the wrapper's coordinates are added again under the activity. This way they
        // also appear under the activity's name. At this point results can only be non-empty
        // through the wrapper entry, so DadWrapper is not null.
        if (!geoCoordActMap_exists)
        {
            if (results.Count > 0)
                results.Add(new Tuple<object, DataAtt, string>(activity, null, activity.DadWrapper.GeoCoords));
        }
        return results;
    }

    /// <summary>
    /// Swaps the first two comma-separated parts and keeps the third, giving the longitude-first
    /// order that KML uses. For example, "51.5, -0.1, 0" splits into "51.5", " -0.1" and " 0" and
    /// becomes " -0.1, 51.5, 0". Input with fewer than three parts throws IndexOutOfRangeException,
    /// and any parts after the third are dropped.
    /// </summary>
    public static string chngOrd(string s)
    {
        var arr = s.Split(',');
        var a = arr[0]; // First element 
        var b = arr[1]; // Second element 
        var c = arr[2]; // Third element 

        string newStr = b + ", " + a + "," + c;

        return newStr;
    }

    private static void MapActivities(XmlTextWriter writer, Tuple<object, DataAtt, string> obj_da_coord)
    {

        bool writerPermit = false;

        string coordsGeo = obj_da_coord.Item3;
        string objOrActDes = "";

        string daDes = "";

        // If the coordinate text is null, changed stays empty and the placemark gets an empty
        // coordinates element.
        string changed = "";

        if (coordsGeo != null && coordsGeo.Contains(""))
        {
            // Strips the labels, so "Latitude: 51.5, Longitude: -0.1, Altitude: 0" becomes "51.5,
            // -0.1, 0" before reordering.
            coordsGeo = coordsGeo.Replace("Latitude: ", "");
            coordsGeo = coordsGeo.Replace("Longitude: ", "");
            coordsGeo = coordsGeo.Replace("Altitude: ", "");
            changed = chngOrd(coordsGeo);
        }

        // An activity entry is named after the activity and described by its coordinate attribute,
        // if it has one. A wrapper entry is named after the wrapped object and gets an empty
        // description, and it is skipped when the wrapper holds no object. Entries of any other
        // type write nothing.
        if (obj_da_coord.Item1 is ActivityFullyLoaded)
        {
            objOrActDes = ((ActivityFullyLoaded)obj_da_coord.Item1).Activity.D;

            if (obj_da_coord.Item2 != null)
            {
                daDes = obj_da_coord.Item2.D;
            }
            writerPermit = true;
        }
        else if (obj_da_coord.Item1 is DadObjectWrapper)
        {
            DadObjectWrapper dw = (DadObjectWrapper)obj_da_coord.Item1;
            if (dw.Obj != null)
            {
                objOrActDes = dw.Obj.D;
                writerPermit = true;
            }
        }

        if (!writerPermit)
        {
            return;
        }
        
        // Writes Placemark containing name, description and a Point element holding the
        // coordinates, closing Point and then Placemark.
        writer.WriteStartElement("Placemark");
        writer.WriteElementString("name", objOrActDes);
        writer.WriteElementString("description", daDes); 

        writer.WriteStartElement("Point");
        writer.WriteElementString("coordinates", changed); 
        writer.WriteEndElement();
        writer.WriteEndElement();
    }

}
