/*
 * Shows a coloured background plane module, keeping one active GameObject after removing
 * duplicates; Execute does nothing, and hiding disables the plane without transitions.
 */
using System.Collections;
using UnityEngine;

public class BackgroundPlane : Plane {
  protected GameObject activeGameObject;

  private Color bgcolor;
  public Color BGColor {
    get { return this.bgcolor; }
    set { this.bgcolor = value; }
  }

  protected override void Initialize(SimpleJSON.JSONNode module) {
    activeGameObject = this.RemoveDuplicates();
    this.InitializePlaneWithColor();
  }

  public override IEnumerator Execute() {
    yield return null;
  }

  public override void SetInvisible() {
    this.DisableWithoutTransitions();
  }

  /// <summary>
  /// Asking for "color" returns the active object's material; any other name returns its transform.
  /// </summary>
  public override object GetBaseProperty(string name) {
    if (name.Equals("color")) {
      return this.activeGameObject.GetComponent<Renderer>().material;
    } else {
      return this.activeGameObject.transform;
    }
  }

  /// <summary>
  /// Reports inactive when no object was kept.
  /// </summary>
  public override bool IsActive() {
    if (this.activeGameObject != null) {
      return this.activeGameObject.activeSelf;
    }
    return false;
  }
}
