/*
 * Forwards a tap to a CloseUIView on the same object by playing a click sound and invoking its
 * DoTouch. With autoInvokeAfterPG set, it does the same when the "mg_pgSuccess" or "mg_pgReject"
 * message arrives, subscribing in Awake and unsubscribing in OnDestroy.
 */
using UnityEngine;

public class InvokeCloseUIView : MonoBehaviour
{
	public bool autoInvokeAfterPG = false;

	public void Run()
	{
		var closeUIViewComp = GetComponent<CloseUIView>();
		if (closeUIViewComp != null)
		{
			MgAudioHelper.Click();
			// DoTouch is called by name, so it need not be public on CloseUIView.
			closeUIViewComp.Invoke("DoTouch", 0f);
		}
	}

	void OnPgSuccessOrReject()
	{
		if (!autoInvokeAfterPG)
			return;
		Run();
	}

	void Awake()
	{
		if (!autoInvokeAfterPG)
			return;

		Messenger.AddListener("mg_pgSuccess", OnPgSuccessOrReject);
		Messenger.AddListener("mg_pgReject", OnPgSuccessOrReject);
	}

	void OnDestroy()
	{
		if (!autoInvokeAfterPG)
			return;

		if (Messenger.eventTable.ContainsKey("mg_pgSuccess"))
		{
			Messenger.RemoveListener("mg_pgSuccess", OnPgSuccessOrReject);
		}

		if (Messenger.eventTable.ContainsKey("mg_pgReject"))
		{
			Messenger.RemoveListener("mg_pgReject", OnPgSuccessOrReject);
		}
	}
}
