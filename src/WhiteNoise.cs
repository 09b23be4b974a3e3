/// <summary>
/// Fills the buffer with random samples from 0 up to Gain while IsActive; Frequency is stored but
/// does not shape the output.
/// </summary>
public class WhiteNoise : Instrument {
  private double increment;
  private double phase;
  private System.Random r;
  public override void Initialize(float f, float g, SimpleJSON.JSONNode e = null) {
    IsActive = false;

    Frequency = f;
    Gain = g;
    r = new System.Random();
  }
  void OnAudioFilterRead(float[] data, int channels) {
    if (IsActive) {
      for (int i = 0; i < data.Length; i += channels) {
        data[i] = (float)r.NextDouble() * Gain;

        if (channels == 2) data[i + 1] = data[i];

      }
    }
  }
}
