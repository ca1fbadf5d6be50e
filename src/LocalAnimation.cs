using UnityEngine;

[RequireComponent(typeof(Animation))]
public class LocalAnimation : MonoBehaviour {
    private Vector3 localPos;
    private bool wasPlaying;
    
    private void Awake () {
        // Captured once in local space and added to localPosition each late update.
        localPos = transform.localPosition;
        wasPlaying = false;
    }
    
	private void LateUpdate() {
        // ignore all animations that are not playing or have ended before the given frame
        if (!GetComponent<Animation>().isPlaying && !wasPlaying) return;
            
        // compensate the new position with the original one
        transform.localPosition += localPos;
        // Set after the offset is added, so the frame the animation stops still gets one last
        // offset before later frames are skipped.
        wasPlaying = GetComponent<Animation>().isPlaying;
	}
}
