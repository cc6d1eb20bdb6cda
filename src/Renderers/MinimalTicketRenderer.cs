/*
 * Renders an iText document and trims one unit from the height of every layout area the base
 * renderer opens, so each page's usable box is slightly shorter.
 */
using iText.Layout.Renderer;
using iText.Layout.Layout;
using iText.Layout;

namespace LoteriasApp.Renderers
{
    public class MinimalTicketRenderer : DocumentRenderer
    {
        public MinimalTicketRenderer(Document doc) : base(doc) { }
        protected override LayoutArea UpdateCurrentArea(LayoutResult overflowResult)
        {
            LayoutArea area = base.UpdateCurrentArea(overflowResult);
            // The box is changed in place on the area the base class returned, so the layout that
            // follows sees the reduced height.
            area.GetBBox().SetHeight(area.GetBBox().GetHeight() - 1);
            return area;
        }
    }
}
