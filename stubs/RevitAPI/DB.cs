// A plain stand-in for Revit's API, written for this project: not Autodesk's code. Revit, a CAD host, can't be had here.
// The document, geometry, elements, connectors and transactions of Autodesk.Revit.DB.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB;

public class ElementId(int id)
{
    public int IntegerValue { get; } = id;
    public static bool operator ==(ElementId a, ElementId b) => a?.IntegerValue == b?.IntegerValue;
    public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    public override bool Equals(object o) => o is ElementId e && e == this;
    public override int GetHashCode() => IntegerValue;
}

public class XYZ(double x, double y, double z)
{
    public double X { get; } = x;
    public double Y { get; } = y;
    public double Z { get; } = z;
    public static XYZ Zero => new XYZ(0, 0, 0);
    public static XYZ BasisX => new XYZ(1, 0, 0);
    public static XYZ BasisY => new XYZ(0, 1, 0);
    public static XYZ BasisZ => new XYZ(0, 0, 1);
    public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static XYZ operator -(XYZ a) => a * -1;
    public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
    public static XYZ operator *(double k, XYZ a) => a * k;
    public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);
    public XYZ Multiply(double k) => this * k;
    public double DotProduct(XYZ b) => X * b.X + Y * b.Y + Z * b.Z;
    public XYZ CrossProduct(XYZ b) => new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
    public double GetLength() => Math.Sqrt(DotProduct(this));
    public double DistanceTo(XYZ b) => (this - b).GetLength();
    public XYZ Normalize() => GetLength() == 0 ? this : this / GetLength();
    public bool IsAlmostEqualTo(XYZ b) => DistanceTo(b) < 1e-9;
    public double AngleOnPlaneTo(XYZ right, XYZ normal)
    {
        XYZ n = normal.Normalize(), a = this - n * DotProduct(n), b = right - n * right.DotProduct(n);
        double t = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
        return t < 0 ? t + 2 * Math.PI : t;
    }
}

public class Transform
{
    public XYZ Origin { get; set; } = XYZ.Zero;
    public XYZ BasisX { get; set; } = XYZ.BasisX;
    public XYZ BasisY { get; set; } = XYZ.BasisY;
    public XYZ BasisZ { get; set; } = XYZ.BasisZ;
    public static Transform CreateRotation(XYZ axis, double angle)
    {
        XYZ k = axis.Normalize();
        XYZ R(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * k.DotProduct(v) * (1 - Math.Cos(angle));
        return new Transform { BasisX = R(XYZ.BasisX), BasisY = R(XYZ.BasisY), BasisZ = R(XYZ.BasisZ) };
    }
    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
}

public abstract class Curve
{
    protected XYZ[] ends;
    public XYZ GetEndPoint(int index) => ends[index];
    public double Length => ends[0].DistanceTo(ends[1]);
}

public class Line : Curve
{
    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) => endpoint1.DistanceTo(endpoint2) < 1.0 / 256
        ? throw new ArgumentException("Curve length is too small for Revit's tolerance.") : new Line { ends = new[] { endpoint1, endpoint2 } };
    public XYZ Direction => (ends[1] - ends[0]).Normalize();
    public XYZ Origin => ends[0];
}

public class Location { internal Element owner; }

public class LocationCurve : Location
{
    Curve curve;
    public Curve Curve { get => curve; set { var old = curve; owner.Document.Log(() => curve = old); curve = value; } }
}

public class LocationPoint : Location
{
    XYZ point;
    /// <summary>
    /// Point can't be set from outside in this stub, whereas Revit lets add-ins set
    /// LocationPoint.Point to move an element.
    /// </summary>
    public XYZ Point { get => point; internal set { var old = point; owner.Document.Log(() => point = old); point = value; } }
}

public class Element
{
    internal readonly List<Connector> conns = new List<Connector>();
    internal Element(Document doc, Location location)
    {
        Document = doc;
        Location = location;
        location.owner = this;
        Id = doc.Add(this);
    }
    public ElementId Id { get; }
    public Document Document { get; }
    public Location Location { get; }
    internal void Move(XYZ v)
    {
        if (Location is LocationCurve lc) lc.Curve = Line.CreateBound(lc.Curve.GetEndPoint(0) + v, lc.Curve.GetEndPoint(1) + v);
        else ((LocationPoint)Location).Point += v;
        conns.ForEach(c => c.Shift(v));
    }
}

public class Document
{
    readonly List<Element> elements = new List<Element>();
    internal readonly List<Action> undo = new List<Action>();
    bool undoing;
    int next = 1;
    public Document() { Create = new Creation.Document(this); }
    public Creation.Document Create { get; }
    /// <summary>
    /// Revit's Document has no such member; there, add-ins list elements with a
    /// FilteredElementCollector.
    /// </summary>
    public IList<Element> Elements => elements.ToList();
    public Element GetElement(ElementId id) => elements.FirstOrDefault(e => e.Id == id);
    public Element GetElement(Reference reference) => GetElement(reference.ElementId);
    /// <summary>
    /// Regenerate does nothing here, because every change takes effect at once; in Revit it updates
    /// the model's derived data.
    /// </summary>
    public void Regenerate() { }
    internal ElementId Add(Element e)
    {
        elements.Add(e);
        Log(() => elements.Remove(e));
        return new ElementId(next++);
    }
    internal void Log(Action back) { if (!undoing) undo.Add(back); }
    internal void Undo(int mark)
    {
        undoing = true;
        for (; undo.Count > mark; undo.RemoveAt(undo.Count - 1)) undo[undo.Count - 1]();
        undoing = false;
    }
}

public class MEPCurve : Element
{
    internal MEPCurve(Document doc, XYZ start, XYZ end, double width, double height) : base(doc, new LocationCurve())
    {
        ((LocationCurve)Location).Curve = Line.CreateBound(start, end);
        Width = width;
        Height = height;
        conns.Add(new Connector(this, 0, null));
        conns.Add(new Connector(this, 1, null));
    }
    public ConnectorManager ConnectorManager => new ConnectorManager(this);
    public double Width { get; }
    public double Height { get; }
    public double Diameter => Width;
    internal Connector Tap(XYZ at)
    {
        var c = new Connector(this, -1, at);
        c.Attach(true);
        return c;
    }
}

public class FamilyInstance : Element
{
    public FamilyInstance(Document doc, XYZ point) : this(doc, point, 1) { }
    internal FamilyInstance(Document doc, XYZ point, int connectors) : base(doc, new LocationPoint())
    {
        ((LocationPoint)Location).Point = point;
        for (int i = 0; i < connectors; i++) conns.Add(new Connector(this, -1, null));
        MEPModel = new MEPModel { ConnectorManager = new ConnectorManager(this) };
    }
    public MEPModel MEPModel { get; }
}

public class MEPModel { public ConnectorManager ConnectorManager { get; internal set; } }

public class ConnectorManager(Element owner)
{
    public ConnectorSet Connectors => new ConnectorSet(owner.conns);
}

public class ConnectorSet : IEnumerable
{
    readonly List<Connector> list;
    internal ConnectorSet(IEnumerable<Connector> items) { list = items.ToList(); }
    public IEnumerator GetEnumerator() => list.GetEnumerator();
    public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(GetEnumerator());
}

public class ConnectorSetIterator(IEnumerator e)
{
    public bool MoveNext() => e.MoveNext();
    public object Current => e.Current;
}

public enum ConnectorType { Invalid, End, Curve }
public enum ConnectorProfileType { Invalid, Round, Rectangular }

public class Connector
{
    readonly int end;
    XYZ at;
    internal readonly List<Connector> refs = new List<Connector>();
    internal Connector(Element owner, int end, XYZ at) { Owner = owner; this.end = end; this.at = at; }
    public Element Owner { get; }
    public ConnectorType ConnectorType => end < 0 && Owner is MEPCurve ? ConnectorType.Curve : ConnectorType.End;
    /// <summary>
    /// Every connector reports Rectangular here, so no round duct can occur, while Revit gives each
    /// connector its actual profile.
    /// </summary>
    public ConnectorProfileType Shape => ConnectorProfileType.Rectangular;
    LocationCurve Curve => (LocationCurve)Owner.Location;
    public XYZ Origin => end >= 0 ? Curve.Curve.GetEndPoint(end) : at ?? ((LocationPoint)Owner.Location).Point;
    public Transform CoordinateSystem
    {
        get
        {
            var t = new Transform { Origin = Origin };
            if (!(Owner is MEPCurve)) return t;
            XYZ d = ((Line)Curve.Curve).Direction;
            t.BasisZ = end == 0 ? -d : d;
            t.BasisY = Math.Abs(d.Z) > 1 - 1e-9 ? XYZ.BasisX : (XYZ.BasisZ - d * d.Z).Normalize();
            t.BasisX = t.BasisY.CrossProduct(t.BasisZ);
            return t;
        }
    }
    public ConnectorSet AllRefs => new ConnectorSet(refs);
    public bool IsConnected => refs.Count > 0;
    public void ConnectTo(Connector other) => Join(this, other, true);
    public void DisconnectFrom(Connector other) => Join(this, other, false);
    static void Join(Connector a, Connector b, bool on)
    {
        if (on) { a.refs.Add(b); b.refs.Add(a); }
        else { a.refs.Remove(b); b.refs.Remove(a); }
        a.Owner.Document.Log(() => Join(a, b, !on));
        foreach (var c in new[] { a, b })
            if (!on && c.ConnectorType == ConnectorType.Curve && !c.IsConnected) c.Attach(false);
    }
    internal void Attach(bool on)
    {
        if (on) Owner.conns.Add(this); else Owner.conns.Remove(this);
        Owner.Document.Log(() => Attach(!on));
    }
    internal void Shift(XYZ v)
    {
        if (at == null) return;
        var old = at;
        Owner.Document.Log(() => at = old);
        at += v;
    }
    internal void MoveTo(XYZ p)
    {
        var ends = new[] { Curve.Curve.GetEndPoint(0), Curve.Curve.GetEndPoint(1) };
        ends[end] = p;
        Curve.Curve = Line.CreateBound(ends[0], ends[1]);
    }
}

public static class ElementTransformUtils
{
    public static void MoveElement(Document document, ElementId elementToMove, XYZ translation)
    {
        var done = new HashSet<Element>();
        var todo = new Queue<Element>(new[] { document.GetElement(elementToMove) });
        while (todo.Count > 0)
        {
            var e = todo.Dequeue();
            if (!done.Add(e)) continue;
            e.Move(translation);
            foreach (var r in e.conns.SelectMany(c => c.refs)) todo.Enqueue(r.Owner);
        }
    }
    public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
    {
        // Only an MEP curve can be copied here, and the copy is always a new Duct of the same
        // width and height. Revit copies any element along with its type and parameters.
        var m = (MEPCurve)document.GetElement(elementToCopy);
        var c = ((LocationCurve)m.Location).Curve;
        return new List<ElementId> { new Mechanical.Duct(document, c.GetEndPoint(0) + translation, c.GetEndPoint(1) + translation, m.Width, m.Height).Id };
    }
    public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle)
    {
        // Only curve-located elements rotate here; Revit also rotates point-based ones such as
        // family instances.
        var lc = (LocationCurve)document.GetElement(elementToRotate).Location;
        var t = Transform.CreateRotation(axis.Direction, angle);
        XYZ R(int i) => axis.Origin + t.OfVector(lc.Curve.GetEndPoint(i) - axis.Origin);
        lc.Curve = Line.CreateBound(R(0), R(1));
    }
}

public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }

public class SubTransaction
{
    readonly Document doc;
    int mark;
    TransactionStatus status = TransactionStatus.Uninitialized;
    public SubTransaction(Document document) { doc = document; }
    public TransactionStatus GetStatus() => status;
    /// <summary>
    /// Start doesn't check for an open Transaction or for a second start, whereas Revit's
    /// SubTransaction needs an active transaction and throws otherwise.
    /// </summary>
    public TransactionStatus Start()
    {
        mark = doc.undo.Count;
        return status = TransactionStatus.Started;
    }
    public TransactionStatus Commit() => End(TransactionStatus.Committed);
    public TransactionStatus RollBack()
    {
        End(TransactionStatus.RolledBack);
        doc.Undo(mark);
        return status;
    }
    TransactionStatus End(TransactionStatus to) => status == TransactionStatus.Started
        ? status = to : throw new InvalidOperationException("The transaction has not been started.");
}

public class Transaction : SubTransaction
{
    /// <summary>
    /// The name is ignored here, while Revit shows a transaction's name in its undo list.
    /// </summary>
    public Transaction(Document document, string name) : base(document) { }
}

public class Reference(ElementId id, XYZ point)
{
    public ElementId ElementId { get; } = id;
    public XYZ GlobalPoint { get; } = point;
}

public class ElementSet { }
