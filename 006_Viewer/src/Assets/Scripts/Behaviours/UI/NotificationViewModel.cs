/*
 * References to a notification's message text and its animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationViewModel : MonoBehaviour {
	public Text Message_Text;
	public Animator Notificator;

	public void Awake() { }
	public void OnDestroy() { }
}
