using NetworkCommon;

/// <summary>
/// Popup that handles server messages: its MessageListener is registered only while it is in, as
/// a phase's is between Enter and Leave.
/// </summary>
public class UINetPopupPanel : UIPopupPanel, IMessageListener
{
    public MessageListener Listener { get; private set; }

    protected override void OnAwake()
    {
        base.OnAwake();

        this.Listener = new MessageListener(this);
        // Leaves the new listener unregistered until In.
        this.Listener.RemoveListener();
    }

    protected override void OnIn(bool isFirstCall)
    {
        base.OnIn(isFirstCall);
        this.Listener.AddListener();
    }

    protected override void OnOut()
    {
        base.OnOut();
        this.Listener.RemoveListener();
    }

    private void OnDestroy()
    {
        if (this.Listener != null)
        {
            this.Listener.RemoveListener();
        }
    }
}
