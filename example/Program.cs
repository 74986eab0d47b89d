// The host's part, standing in for Revit: loads a model and the manifest's command, runs it, prints the model.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace WelviVio.Example;

public static class Program
{
    public static void Main(string[] args)
    {
        Document doc = Load(File.ReadAllLines(args[0]));
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        XElement addIn = XElement.Load(Path.Combine(dir, "WelviVio.HVAC.addin")).Element("AddIn");
        var command = (IExternalCommand)Assembly.LoadFrom(Path.Combine(dir, addIn.Element("Assembly").Value)).CreateInstance(addIn.Element("FullClassName").Value);
        string message = "";
        Console.WriteLine("Result: " + command.Execute(new ExternalCommandData(new UIApplication(new UIDocument(doc))), ref message, new ElementSet()));
        Console.Write(Describe(doc));
    }

    // Lines `duct x1 y1 z1 x2 y2 z2 width height` and `vent n x y z` (on the n-th duct), in feet; ducts whose ends meet are connected.
    public static Document Load(IEnumerable<string> lines)
    {
        var doc = new Document();
        var ducts = new List<Duct>();
        foreach (string[] f in lines.Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(f => f.Length > 0))
        {
            double[] v = f.Skip(1).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            if (f[0] == "vent")
            {
                MechanicalUtils.ConnectAirTerminalOnDuct(doc, new FamilyInstance(doc, new XYZ(v[1], v[2], v[3])).Id, ducts[(int)v[0] - 1].Id);
                continue;
            }
            var duct = new Duct(doc, new XYZ(v[0], v[1], v[2]), new XYZ(v[3], v[4], v[5]), v[6], v[7]);
            foreach (Connector mine in duct.ConnectorManager.Connectors)
                foreach (Connector other in ducts.SelectMany(d => d.ConnectorManager.Connectors.Cast<Connector>()))
                    if (mine.Origin.IsAlmostEqualTo(other.Origin)) mine.ConnectTo(other);
            ducts.Add(duct);
        }
        return doc;
    }

    // A line an element in id order: `<kind> <id>: <points> -> <ids it is connected to>`.
    public static string Describe(Document doc) => string.Concat(doc.Elements.Select(e =>
    {
        string P(XYZ p) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", p.X, p.Y, p.Z);
        var curve = (e.Location as LocationCurve)?.Curve;
        var connectors = e is Duct duct ? duct.ConnectorManager.Connectors : ((FamilyInstance)e).MEPModel.ConnectorManager.Connectors;
        var ids = connectors.Cast<Connector>().SelectMany(c => c.AllRefs.Cast<Connector>()).Select(c => c.Owner.Id.IntegerValue).OrderBy(i => i);
        string points = curve != null ? P(curve.GetEndPoint(0)) + " " + P(curve.GetEndPoint(1)) : P(((LocationPoint)e.Location).Point);
        return $"{e.GetType().Name} {e.Id.IntegerValue}: {points} -> {string.Join(" ", ids)}\n";
    }));
}
