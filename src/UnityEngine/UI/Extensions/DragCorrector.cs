using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{

	/// <summary>
	/// Ensures an EventSystem exists on the same object for GetComponent below.
	/// </summary>
	[RequireComponent(typeof(UnityEngine.EventSystems.EventSystem))]
	[AddComponentMenu("UI/Extensions/DragCorrector")]
	public class DragCorrector : MonoBehaviour
	{
		//set this to the dpi for which your number of pixel threshold was calculated
		public int baseTH = 6;
		public int basePPI = 210;
		public int dragTH ;


		void Start()
		{
			//set the pixel drag threshold when the game starts by checking the current device's dpi and scaling correctly from the initial value
			dragTH = baseTH * (int)Screen.dpi / basePPI; //this will increase or decrease the threshold depending on how different the screen is to your base dpi

			EventSystem eventSystem = GetComponent<EventSystem>();

			if (eventSystem)
			{
				eventSystem.pixelDragThreshold = dragTH;
			}
		}
	}
}
