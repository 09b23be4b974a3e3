/*
 * Disables the Vuforia behaviour on Awake, so AR tracking starts switched off.
 */
using UnityEngine;
using Vuforia;

public class ARCameraLoader : MonoBehaviour {
  void Awake() {
    VuforiaBehaviour.Instance.enabled = false;
  }

  void Update() {
  }
}
