/// <summary>
/// The kinds of section items UISectionPanel.AddItem can create; each one maps to a prefab under UI/SectionItems/.
/// </summary>
public enum UISectionItemType
{
    /// <summary>
    /// Values follow declaration order, so inserting a member shifts the values of all later ones.
    /// </summary>
    Text,
    IconText,
    Separator,
    Space,
    Button,
    IconButton,
    ListIconButton,
    ColorButton,
    Dropdown,
    InputText,
    HorizontalGroup,
    ListGroup,
    EntityItemQty,
    Grid,
    Progress,
    Toggle,
    Slider,
    Spinner,
    KeyRemap,
    ToggleListGroup,
    CollapseGroup,
    SpendPoints,
    JobRoleItem,
    ColonistSelectItem,
    VehicleTemplateBtn,
    VehicleItem,
    CraftQueueItem,
    EquipmentSlot,
    Inventory
}
