/// <summary>
/// Lifecycle states a gesture recognizer can be in, from Possible onward.
/// </summary>
public enum TKGestureRecognizerState
{
	Possible,
	Began,
	FailedOrEnded,
	RecognizedAndStillRecognizing,
	Recognized
}
