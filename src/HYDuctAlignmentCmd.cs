/*
 * Runs the duct alignment in four steps. It shows the settings dialog, then asks for a base duct
 * and then a duct to align, each picked by a point on it. It then calls the alignment inside one
 * transaction. Cancelling the dialog or either pick returns Cancelled before any transaction
 * starts, so the model is untouched.
 */
using System.Windows.Forms;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace WelviVio.HVAC
{
    /// <summary>
    /// 相邻矩形风管对齐命令
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class HYDuctAlignmentCmd : IExternalCommand
    {
        /// <summary>
        /// 命令入口：设置对齐方式，选择基准风管和待对齐风管后对齐
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            Document doc = uiDoc.Document;
            HYDuctAlignmentForm form = new HYDuctAlignmentForm();
            if (form.ShowDialog() != DialogResult.OK)
            {
                return Result.Cancelled;
            }
            Reference baseRef, alignRef;
            try
            {
                // PointOnElement picks keep the clicked point, which is passed on along with each
                // duct.
                baseRef = uiDoc.Selection.PickObject(ObjectType.PointOnElement, "请选择基准风管");
                alignRef = uiDoc.Selection.PickObject(ObjectType.PointOnElement, "请选择待对齐风管");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return Result.Cancelled;
            }
            Transaction trans = new Transaction(doc, "相邻矩形风管对齐");
            trans.Start();
            // The as-casts give null when a pick wasn't a duct. The form's values are already
            // converted to feet and radians.
            new HYDuctAlignment().NewPipePIANYI(doc.GetElement(baseRef) as Duct, baseRef.GlobalPoint, doc.GetElement(alignRef) as Duct, alignRef.GlobalPoint, form.Distance, form.Angle, form.Model);
            trans.Commit();
            return Result.Succeeded;
        }
    }
}
