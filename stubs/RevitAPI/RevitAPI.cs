// A plain stand-in for Revit's API, written for this project: not Autodesk's code. Revit, a CAD host, can't be had here.
// Elbows, duct breaks and air terminals, and the UI: a pick is a line typed on standard input.
using System;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        readonly DB.Document doc;
        internal Document(DB.Document doc) { this.doc = doc; }
        /// <summary>
        /// This elbow is a plain two-connector instance at the meeting point and needs no fitting
        /// type. Revit instead places the elbow family chosen by the ducts' type or routing
        /// preferences.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            Line l1 = (Line)((LocationCurve)connector1.Owner.Location).Curve, l2 = (Line)((LocationCurve)connector2.Owner.Location).Curve;
            XYZ d1 = l1.Direction, d2 = l2.Direction, w = l1.Origin - l2.Origin;
            double b = d1.DotProduct(d2), d = d1.DotProduct(w), e = d2.DotProduct(w), den = 1 - b * b;
            XYZ p = den < 1e-12 ? null : l1.Origin + d1 * ((b * e - d) / den);
            if (p == null || p.DistanceTo(l2.Origin + d2 * ((e - b * d) / den)) > 1e-6)
                throw new InvalidOperationException("The elbow can't be made: the ducts' centre lines don't meet.");
            connector1.MoveTo(p);
            connector2.MoveTo(p);
            var elbow = new FamilyInstance(doc, p, 2);
            connector1.ConnectTo(elbow.conns[0]);
            connector2.ConnectTo(elbow.conns[1]);
            return elbow;
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        public Duct(Document doc, XYZ start, XYZ end, double width, double height) : base(doc, start, end, width, height) { }
    }

    public static class MechanicalUtils
    {
        public static ElementId BreakCurve(Document document, ElementId ductId, XYZ ptBreak)
        {
            var d = (Duct)document.GetElement(ductId);
            var lc = (LocationCurve)d.Location;
            var l = (Line)lc.Curve;
            double t = (ptBreak - l.Origin).DotProduct(l.Direction);
            if (t <= 0 || t >= l.Length || (l.Origin + l.Direction * t).DistanceTo(ptBreak) > 1e-6)
                throw new ArgumentException("The given point is not on the duct curve.");
            var keep = Line.CreateBound(l.Origin, ptBreak);
            var n = new Duct(document, ptBreak, l.GetEndPoint(1), d.Width, d.Height);
            foreach (var r in d.conns[1].refs.ToList())
            {
                d.conns[1].DisconnectFrom(r);
                n.conns[1].ConnectTo(r);
            }
            foreach (var c in d.conns.Where(c => c.ConnectorType == ConnectorType.Curve && (c.Origin - ptBreak).DotProduct(l.Direction) > 0).ToList())
                foreach (var r in c.refs.ToList())
                {
                    c.DisconnectFrom(r);
                    n.Tap(c.Origin).ConnectTo(r);
                }
            lc.Curve = keep;
            return n.Id;
        }

        public static bool ConnectAirTerminalOnDuct(Document document, ElementId airTerminalId, ElementId ductId)
        {
            var f = (FamilyInstance)document.GetElement(airTerminalId);
            var l = (Line)((LocationCurve)document.GetElement(ductId).Location).Curve;
            double t = (((LocationPoint)f.Location).Point - l.Origin).DotProduct(l.Direction);
            if (t < 0 || t > l.Length) return false;
            ((Duct)document.GetElement(ductId)).Tap(l.Origin + l.Direction * t).ConnectTo(f.conns[0]);
            return true;
        }
    }
}

namespace Autodesk.Revit.DB.Plumbing { public enum PipeSystemType { UndefinedSystemType } }
namespace Autodesk.Revit.DB.Electrical { public enum ElectricalSystemType { UndefinedSystemType } }
namespace Autodesk.Revit.DB.Structure { public enum StructuralType { NonStructural } }

namespace Autodesk.Revit.Exceptions { public class OperationCanceledException : Exception { } }

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.DB;

    public enum Result { Failed = -1, Succeeded, Cancelled }

    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }

    public class ExternalCommandData(UIApplication application) { public UIApplication Application { get; } = application; }

    public class UIApplication(UIDocument activeUIDocument) { public UIDocument ActiveUIDocument { get; } = activeUIDocument; }

    public class UIDocument(Document document)
    {
        public Document Document { get; } = document;
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    using Autodesk.Revit.DB;

    public enum ObjectType { Nothing, Element, PointOnElement }

    public class Selection
    {
        public XYZ PickPoint(string statusPrompt) => Point(Read(statusPrompt), 0);
        /// <summary>
        /// objectType is ignored and any element id typed is returned, whereas Revit limits what
        /// the user can pick by it.
        /// </summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            var v = Read(statusPrompt);
            return new Reference(new ElementId((int)v[0]), Point(v, 1));
        }
        static XYZ Point(double[] v, int i) => new XYZ(v[i], v[i + 1], v[i + 2]);
        static double[] Read(string prompt)
        {
            Console.WriteLine(prompt);
            string line = Console.In.ReadLine();
            if (string.IsNullOrWhiteSpace(line)) throw new Exceptions.OperationCanceledException();
            return line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
