/*
 * Lists the actions a region's menu can offer and describes a single menu entry. RegionMenuItem
 * holds its action, caption, enabled state and check state, and nests further entries in SubItems
 * to form a submenu. Because it is a struct, a copy shares the same SubItems list, and a default
 * instance has SubItems set to null.
 */
using System.Collections.Generic;

namespace Quavinia.Common.Logic.Entity.Drawing
{
    public enum RegionManagingItem
    {
        miRegionChangeName,
        miRegionChangeColor,
        miRegionDelete,
        miRegionInsertPoint,
        miRegionDeletePoint,
        miRegionEditCaption,
        miRegionShowHashMarks,
        miRegionNerveDiameter,
        miRegionNerveDiameterItem,
        miRegionSeparator,
        miRegionDeleteAll,
        miRegionGoTo,
        miRegionVisible,
        miRegionWAC,
        miRegionShowControlPoints,
        miRegionAngleMeasureUnit,
        miRegionAngleMeasureUnitItem,
        miRegionHUProfileGraph,
        GraphDataAvailable,
        ItemHistogram,

        // other spellings used by the shapes
        Separator = miRegionSeparator,
        Spacer = miRegionSeparator,
        CheckableSubItem = miRegionAngleMeasureUnitItem,
        SUbItem = miRegionAngleMeasureUnit,
        HUProfileGraph = miRegionHUProfileGraph,
        ItemSetWaterAtt = miRegionWAC,
        EditCaption = miRegionEditCaption,
        GoToCentral = miRegionGoTo,
        ShowHashmarks = miRegionShowHashMarks,
        ShowControlPoints = miRegionShowControlPoints,
        InsertPoint = miRegionInsertPoint,
        DeletePoint = miRegionDeletePoint,
        InsertControlPoint = miRegionInsertPoint,
        DeleteControlPoint = miRegionDeletePoint,
        ToolDiameter = miRegionNerveDiameterItem,
        CrossSectionDiameter = miRegionNerveDiameter,

        // spellings used by the views' menu handler
        MenuRegName = miRegionChangeName,
        MenuRegColor = miRegionChangeColor,
        MenuDeleteRegion = miRegionDelete,
        MenuInsertRegionPoint = miRegionInsertPoint,
        MenuDeleteRegionPoint = miRegionDeletePoint,
        MenuEditRegionDescription = miRegionEditCaption,
        MenuRegShowHashmarks = miRegionShowHashMarks,
        MenuRegNerveDiameterChanged = miRegionNerveDiameterItem,
        MenuRegDeleteAllRegions = miRegionDeleteAll,
        MenuRegGotoRegion = miRegionGoTo,
        MenuRegVisible = miRegionVisible,
        MenuRegProperties = miRegionWAC,
        MenuRegShowPoints = miRegionShowControlPoints,
        MenuRegAngleMeasureUnitChanged = miRegionAngleMeasureUnitItem,
        MenuRegShowHUProfileGraphForRegion = miRegionHUProfileGraph
    }

    public struct RegionMenuItem
    {
        public RegionManagingItem ItemName;
        public string ItemCaption;
        public bool Enabled;
        public bool CheckOnClick;
        public bool Checked;
        public List<RegionMenuItem> SubItems;
    }
}
