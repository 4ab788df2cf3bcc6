/*
 * Every updateStep seconds, reads sampleDataLength samples of the clip from the source's current
 * play position and stores the average absolute value as clipLoudness. It shows sprite1 while that
 * value is at least changeValue, and sprite2 otherwise.
 */
using UnityEngine;

public class audloudness : MonoBehaviour
{
    public AudioSource audioSource;
 
    public float updateStep = 0.1f;
    public int sampleDataLength = 1024;
 
    private float currentUpdateTime = 0f;
 
    public float clipLoudness;
    public float changeValue;
    private float[] clipSampleData;
    public SpriteRenderer mat;
    public Sprite sprite1;
    public Sprite sprite2;
 
    void Awake()
    {
        if (!audioSource)
        {
            Debug.LogError(GetType() + ".Awake: there was no audioSource set.");
        }
        clipSampleData = new float[sampleDataLength];
    }
 
    void Update()
    {
        currentUpdateTime += Time.deltaTime;
        if (currentUpdateTime >= updateStep)
        {
            currentUpdateTime = 0f;
            // For a stereo clip the samples are interleaved, so 1024 values cover only 512 sample
            // frames.
            audioSource.clip.GetData(clipSampleData, audioSource.timeSamples);
            clipLoudness = 0f;
            foreach (var sample in clipSampleData)
            {
                clipLoudness += Mathf.Abs(sample);
            }
            clipLoudness /= sampleDataLength; //clipLoudness is what you are looking for
        }

        // The sprite is checked every frame against the last computed value, so it can change only
        // after an update step.
        if (clipLoudness >= changeValue) {
            mat.sprite = sprite1;
            return;
        }

        mat.sprite = sprite2;
    }
}
