using System.Web.UI.WebControls;

namespace FTWebControl
{
    /// <summary>
    /// The report grid. Binding sets each cell's Text after RowCreated, which clears the controls RowCreated added,
    /// so for a data-bound row RowCreated is raised once its cells are bound, just before RowDataBound.
    /// </summary>
    public class FTReportGridUC : GridView
    {
        protected override void OnRowCreated(GridViewRowEventArgs e)
        {
            if (e.Row.DataItem == null)
                base.OnRowCreated(e);
        }

        protected override void OnRowDataBound(GridViewRowEventArgs e)
        {
            if (e.Row.DataItem != null)
                base.OnRowCreated(e);
            base.OnRowDataBound(e);
        }
    }
}
