using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WinSpotMonitor.Control
{
    /// <summary>
    /// Grid.Row, Grid.Column and their spans set inside an item template are ignored because the item container
    /// is the Grid's direct child, so they are copied onto the container.
    /// </summary>
    public class GridAwareItemsControl : System.Windows.Controls.ItemsControl
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            ContentPresenter cp = (ContentPresenter)base.GetContainerForItemOverride();

            // Without a template there are no bindings to copy.
            if (null == ItemTemplate) return cp;

            // Loads a throwaway instance of the template only to read its bindings; it is never
            // displayed.
            FrameworkElement e = (FrameworkElement)ItemTemplate.LoadContent();
            BindingExpression rowExpr = e.GetBindingExpression(Grid.RowProperty);
            BindingExpression colExpr = e.GetBindingExpression(Grid.ColumnProperty);

            if (null != rowExpr) cp.SetBinding(Grid.RowProperty, rowExpr.ParentBinding);
            if (null != colExpr) cp.SetBinding(Grid.ColumnProperty, colExpr.ParentBinding);

            BindingExpression rowSpanExpr = e.GetBindingExpression(Grid.RowSpanProperty);
            BindingExpression colSpanExpr = e.GetBindingExpression(Grid.ColumnSpanProperty);
            if (null != rowSpanExpr) cp.SetBinding(Grid.RowSpanProperty, rowSpanExpr.ParentBinding);
            if (null != colSpanExpr) cp.SetBinding(Grid.ColumnSpanProperty, colSpanExpr.ParentBinding);

            return cp;
        }
    }
}
