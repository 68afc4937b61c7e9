/*
 * Names the two layouts a policy view can take.
 */
namespace PolicyPopup {
	public enum PolicyViewOrientation {
		Landscape,
		Portrait
	}
}
