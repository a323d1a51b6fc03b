/*
 * Coroutine extension that plays a clip and calls onComplete when it ends; being an iterator, it
 * does nothing until run, e.g. through StartCoroutine. With ignoreTimeScale it advances the clip
 * itself from Time.realtimeSinceStartup, which keeps counting while Time.timeScale is 0; otherwise
 * it leaves playback to the Animation component.
 */
using UnityEngine;
using System.Collections;

public static class AnimationPlayIgnoreTimeScale
{
    public static IEnumerator Play(this Animation animation, string clipName, bool ignoreTimeScale, System.Action onComplete)
    {
        if (ignoreTimeScale)
        {
            AnimationState _currState = animation[clipName];

            bool isPlaying = true;
            float _progressTime = 0f;
            float _timeAtLastFrame = 0f;
            float _timeAtCurrentFrame = 0f;
            bool _inReversePlaying = false;

            float _deltaTime = 0f;

            //開始
            animation.Play(clipName);
            _timeAtLastFrame = Time.realtimeSinceStartup;

            // Each frame adds real elapsed time to _progressTime and samples the pose at that
            // fraction of the clip length, e.g. length 2s and 0.5s elapsed gives normalizedTime
            // 0.25, or 0.75 while a PingPong clip runs in reverse.
            while (isPlaying)
            {
                _timeAtCurrentFrame = Time.realtimeSinceStartup;
                _deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
                _timeAtLastFrame = _timeAtCurrentFrame;

                _progressTime += _deltaTime;

                _currState.normalizedTime = _inReversePlaying ? 1.0f - _progressTime / _currState.length : _progressTime / _currState.length;

                animation.Sample();

                if (_progressTime >= _currState.length)
                {
                    switch (_currState.wrapMode)
                    {
                        case WrapMode.Loop:
                            _progressTime = 0f;

                            break;
                        case WrapMode.PingPong:
                            _progressTime = 0f;

                            _inReversePlaying = !_inReversePlaying;

                            break;
                        // Nothing resets here, so for ClampForever the loop never ends and
                        // onComplete never runs; Loop and PingPong also keep the loop running, and
                        // only the other wrap modes end it.
                        case WrapMode.ClampForever:
                            break;
                        default:
                            isPlaying = false;
                            break;
                    }
                }

                yield return new WaitForEndOfFrame();
            }
            // isPlaying==false;
            yield return null;
            if (onComplete != null)
            {
                onComplete();
            }
        }
        else
        {
            animation.Play(clipName);
            if (onComplete != null)
            {
                // Without a callback the coroutine ends right after starting the clip.
                while (animation.IsPlaying(clipName))
                {
                    yield return null;
                }
                onComplete();
            }
        }
    }
}
