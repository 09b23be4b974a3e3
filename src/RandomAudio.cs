using System.Collections;
using UnityEngine;

/// <summary>
/// An AudioPlay that plays one of its web assets, picked at random.
/// </summary>
public class RandomAudio : AudioPlay {
  protected override IEnumerator SetClip() {
    this.AudioIndex = Random.Range(0, this.webAssets.Count);
    return base.SetClip();
  }
}
