/*
 * Keeps a view model's ObservableCollection of DynamicPlateDto in step with a DataGrid's multi-row
 * selection through an attached property. Setting the property hooks the grid's SelectionChanged
 * event, and each selection change then rebuilds the bound collection from the grid. Data flows
 * only from the grid to the collection, so adding to the collection selects nothing in the grid.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using MainService.Shared.Dtos;

namespace Analysis.Common.Core
{
    /// <summary>
    /// DataGrid 选中项行为，用于 MVVM 模式下绑定选中项
    /// </summary>
    public static class DataGridSelectedItemsBehavior
    {
        #region 依赖属性

        /// <summary>
        /// 绑定选中项依赖属性
        /// </summary>
        public static readonly DependencyProperty BindableSelectedItemsProperty =
            DependencyProperty.RegisterAttached(
                "BindableSelectedItems",
                typeof(ObservableCollection<DynamicPlateDto>),
                typeof(DataGridSelectedItemsBehavior),
                new FrameworkPropertyMetadata(null, OnBindableSelectedItemsChanged));

        public static void SetBindableSelectedItems(DependencyObject obj, ObservableCollection<DynamicPlateDto> value)
        {
            obj.SetValue(BindableSelectedItemsProperty, value);
        }

        public static ObservableCollection<DynamicPlateDto> GetBindableSelectedItems(DependencyObject obj)
        {
            return (ObservableCollection<DynamicPlateDto>)obj.GetValue(BindableSelectedItemsProperty);
        }

        #endregion

        #region 选中项变更处理

        /// <summary>
        /// 当绑定集合变化时，同步到 DataGrid
        /// </summary>
        private static void OnBindableSelectedItemsChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // On a target that is not a DataGrid, the value is stored but no handler is hooked.
            if (d is not DataGrid grid)
            {
                return;
            }

            // 检查当前事件处理器是否已绑定
            var newCollection = e.NewValue as ObservableCollection<DynamicPlateDto>;
            // Removing before adding keeps a single subscription when one collection replaces
            // another, and a null new value leaves the grid unhooked.
            if (e.OldValue is ObservableCollection<DynamicPlateDto>)
            {
                grid.SelectionChanged -= Grid_SelectionChanged;
            }

            if (newCollection != null)
            {
                grid.SelectionChanged += Grid_SelectionChanged;
            }
        }

        /// <summary>
        /// 当 DataGrid 选中项变化时，更新绑定集合
        /// </summary>
        private static void Grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is not DataGrid grid)
            {
                return;
            }

            // 获取绑定集合
            var bindableCollection = GetBindableSelectedItems(grid);
            if (bindableCollection == null)
            {
                return;
            }

            // 清空并同步选中项
            bindableCollection.Clear();
            // Every selected item must be a DynamicPlateDto, or the cast throws midway and the
            // collection is left partly filled. Because the collection is cleared first, each
            // selection change raises a Reset and then one Add per selected row.
            foreach (var item in grid.SelectedItems)
            {
                bindableCollection.Add((DynamicPlateDto)item);
            }
        }

        #endregion
    }
}
