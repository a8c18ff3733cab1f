/// <summary>
/// The close button of the cross-promotion view: asks CPStateController to close it.
/// </summary>
public class CloseUIView : ButtonWidget
{
    protected override void DoTouch()
    {
        if (Messenger.eventTable.ContainsKey("mg_cpCloseUIView"))
        {
            Messenger.Broadcast("mg_cpCloseUIView");
        }
    }
}
