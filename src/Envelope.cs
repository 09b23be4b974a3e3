/*
 * Shapes a note's loudness with an attack, decay, sustain and release envelope by fading the
 * AudioSource volume through a DOTween sequence. Initialize reads the four stage values from an
 * array in that order. TriggerEnvelope starts playback and queues the fades, and Update stops the
 * source and sets IsDone once its sequences complete.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Envelope : MonoBehaviour {
  // time in seconds that note is 'on'
  private float duration;
  // sustainLvl from 0 - 1 (off - on)
  private float attackTime, decayTime, sustainLvl, releaseTime;
  public AudioSource source;
  public bool IsDone;
  private List<Sequence> seqs;
  private float volume;
  public float Volume {
    get { return volume; }
    set { volume = value; }
  }

  public virtual void Initialize(float dur, SimpleJSON.JSONArray e) {
    IsDone = true;
    source = this.gameObject.GetComponent<AudioSource>();

    duration = dur;
    attackTime = e[0].AsFloat;
    decayTime = e[1].AsFloat;
    sustainLvl = e[2].AsFloat;
    releaseTime = e[3].AsFloat;
    seqs = new List<Sequence>();
  }
  void Update() {
    if (source.isPlaying) {
      foreach (Sequence seq in seqs) {
        if (seq.IsComplete()) {
          // Breaking out after one removal avoids changing the list during enumeration, so at most
          // one sequence is dropped per frame.
          seqs.Remove(seq);
          break;
        }
      }
      if (seqs.Count == 0) {
        source.Stop();
        IsDone = true;
      }
    }
  }

  public IEnumerator TriggerEnvelope() {
    if (!source.isPlaying) {
      source.Play();
    }

    Sequence mySeq = DOTween.Sequence();

    mySeq.Append(source.DOFade(1 * volume, attackTime));
    mySeq.Append(source.DOFade(sustainLvl * volume, decayTime));
    // The sustain stage fills the rest of the note: a 2 s note with 0.1 s attack, 0.2 s decay and
    // 0.5 s release holds for 1.2 s.
    mySeq.Append(source.DOFade(sustainLvl * volume, duration - (attackTime + decayTime + releaseTime)));
    mySeq.Append(source.DOFade(0, releaseTime));

    mySeq.Play();

    seqs.Add(mySeq);

    yield return null;
  }

}
