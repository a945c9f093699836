/// <summary>
/// Help window whose close handler only destroys the panel.
/// </summary>
public class UIWinHelpControls : UIWindowPanel
{
    public void OnCloseBtnClicked()
    {
        Destroy();
    }
}
