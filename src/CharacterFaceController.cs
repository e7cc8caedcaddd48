using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Layered character face rendering with randomizable layers.
///
/// Attach this to a GameObject. For each layer you want to randomize, create
/// a child GameObject with an <see cref="Image"/> component and assign it in
/// the inspector, then populate the corresponding sprite list.
///
/// Layer rendering order (bottom to top) is determined by the child transform
/// sibling order — put faceImage first, then eyesImage, then mouthImage.
///
/// A new face is picked whenever <c>GameEvents.OnGenerateCharacter</c> fires.
/// </summary>
public class CharacterFaceController : MonoBehaviour
{
    [Header("Layers")]
    public Image faceImage;
    public Image eyesImage;
    public Image mouthImage;

    public List<Sprite> faces;

    [Header("Blink Timing")]
    [SerializeField] private float minBlinkInterval = 2f;
    [SerializeField] private float maxBlinkInterval = 6f;
    [SerializeField] private float blinkDuration = 0.12f;

    [Header("Eye Sprites")]
    public Sprite eyeBlink;
    public Sprite eyeWink;
    public Sprite eyeNeutral;

    [Header("Mouth / Expression Sprites")]
    public Sprite mouthHappy;
    public Sprite mouthNeutral;
    public Sprite mouthFrown;
    public Sprite mouthHurt;
    public Sprite mouthTalk;

    private Coroutine _blinkRoutine;

    public static CharacterFaceController Instance { get; private set; }

    void Awake()
    {
        // A second controller destroys its own GameObject, so only the first keeps the static
        // Instance and loads face overrides.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Overrides replace entries of faces in place before any face is picked, so indices saved
        // with GetFaceIndex still point at the same slot.
        LoadFaceOverrides();
    }

    /// <summary>
    /// The eyes a blink returns to. Only HandleStatsChanged sets this.
    /// </summary>
    private Sprite _restingEyes;

    void OnEnable()
    {
        GameEvents.OnStatsChanged += HandleStatsChanged;
        GameEvents.OnGenerateCharacter += NewFace;
        // The blink loop is stopped in OnDisable and started fresh on each enable.
        _blinkRoutine = StartCoroutine(BlinkLoop());
    }

    void OnDisable()
    {
        GameEvents.OnStatsChanged -= HandleStatsChanged;
        GameEvents.OnGenerateCharacter -= NewFace;
        if (_blinkRoutine != null)
            StopCoroutine(_blinkRoutine);
    }

    // ------------------------------------------------------------------
    // React to damage/healing by swapping eyes and mouth expressions
    // ------------------------------------------------------------------

    void HandleStatsChanged(CharacterStats stats)
    {
        // A maxHP of zero or less is skipped so the division below never divides by zero.
        if (stats == null || stats.maxHP <= 0) return;

        if (mouthImage == null || eyesImage == null)
        {
            Debug.LogWarning($"CharacterFaceController: mouthImage/eyesImage not assigned on {name}.");
            return;
        }

        float healthPercent = (float)stats.currentHP / stats.maxHP;

        // Bands are tested from lowest up, so their order matters. For example, 1 of 4 HP (0.25)
        // is hurt, 1 of 3 (0.333) is frown, 4 of 5 is neutral, and only full HP or more is happy.
        if (healthPercent <= 0.25f)
        {
            mouthImage.sprite = mouthHurt;
            _restingEyes = eyeWink;
        }
        else if (healthPercent <= 1f / 3f)
        {
            mouthImage.sprite = mouthFrown;
            _restingEyes = eyeNeutral;
        }
        else if (healthPercent < 1f)
        {
            mouthImage.sprite = mouthNeutral;
            _restingEyes = eyeNeutral;
        }
        else
        {
            mouthImage.sprite = mouthHappy;
            _restingEyes = eyeNeutral;
        }

        // Applied now as well as stored, so the new expression shows without waiting for the next
        // blink.
        eyesImage.sprite = _restingEyes;
    }

    /// <summary>
    /// Returns the index of the currently-displayed face sprite in the
    /// <see cref="faces"/> list, or -1 if the face image or list isn't in
    /// the expected state.
    /// </summary>
    public int GetFaceIndex()
    {
        if (faces == null || faceImage == null) return -1;
        // IndexOf gives -1 when the shown sprite is not in the list.
        return faces.IndexOf(faceImage.sprite);
    }

    /// <summary>
    /// Restores the face from a previously-saved index. An out-of-range
    /// index falls back to a random face from the list.
    /// </summary>
    public void SetFaceIndex(int index)
    {
        if (faces == null || faces.Count == 0 || faceImage == null) return;

        if (index < 0 || index >= faces.Count)
        {
            index = Random.Range(0, faces.Count);
        }
        faceImage.sprite = faces[index];
    }

    // ------------------------------------------------------------------
    // Modding
    // ------------------------------------------------------------------

    /// <summary>
    /// Replaces any face sprite that has a matching "&lt;spriteName&gt;.png" file in
    /// the CustomFaces folder next to the game executable. The PNG's filename
    /// (without extension) must match the sprite's Unity name (e.g.,
    /// "Face_1.png" replaces the sprite named "Face_1").
    /// </summary>
    void LoadFaceOverrides()
    {
        if (faces == null || faces.Count == 0) return;

        string dir;
        try
        {
            // The folder sits next to the data folder. If that has no parent, persistentDataPath
            // is used instead.
            DirectoryInfo parent = Directory.GetParent(Application.dataPath);
            dir = Path.Combine(parent != null ? parent.FullName : Application.persistentDataPath, "CustomFaces");
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"CharacterFaceController: could not access CustomFaces folder: {ex.Message}");
            return;
        }

        // The README is rewritten on every start, so its list follows the current face names.
        WriteFaceOverrideReadme(dir);

        string[] files;
        try
        {
            files = Directory.GetFiles(dir);
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"CharacterFaceController: could not list CustomFaces folder: {ex.Message}");
            return;
        }

        // Each slot takes the first matching PNG. Names compare case-insensitively, so
        // "face_1.PNG" also replaces "Face_1".
        for (int i = 0; i < faces.Count; i++)
        {
            Sprite original = faces[i];
            if (original == null) continue;

            string match = null;
            foreach (string file in files)
            {
                if (Path.GetExtension(file).Equals(".png", System.StringComparison.OrdinalIgnoreCase) &&
                    Path.GetFileNameWithoutExtension(file).Equals(original.name, System.StringComparison.OrdinalIgnoreCase))
                {
                    match = file;
                    break;
                }
            }

            if (match == null) continue;

            try
            {
                byte[] bytes = File.ReadAllBytes(match);
                // The 2x2 size is only a starting size. LoadImage resizes the texture to the PNG's
                // own dimensions.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                if (!tex.LoadImage(bytes))
                {
                    Debug.LogWarning($"CharacterFaceController: '{match}' is not a valid image; keeping built-in face.");
                    continue;
                }
                // Point filtering keeps small pixel-art faces sharp when scaled up. Clamp stops
                // the edges from wrapping.
                tex.filterMode = FilterMode.Point;
                tex.wrapMode = TextureWrapMode.Clamp;
                // Reusing the original pixelsPerUnit keeps the replacement on the built-in
                // sprite's scale.
                faces[i] = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height),
                                         new Vector2(0.5f, 0.5f), original.pixelsPerUnit);
                // Sprite.Create gives no name. Copying it keeps the README listing the same names
                // and lets the next start match this slot again.
                faces[i].name = original.name;
                Debug.Log($"CharacterFaceController: replaced face '{original.name}' from {match}");
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning($"CharacterFaceController: failed to load face override '{match}': {ex.Message}");
            }
        }
    }

    void WriteFaceOverrideReadme(string dir)
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Drop a PNG here named EXACTLY after the face you want to replace,");
            sb.AppendLine("then restart the game. The image swaps in for that face slot.");
            sb.AppendLine("(Any reasonable resolution works; matching the original's shape looks best. 32x32px)");
            sb.AppendLine();
            sb.AppendLine("Replaceable faces:");
            foreach (Sprite face in faces)
            {
                if (face != null) sb.AppendLine($"  {face.name}.png");
            }
            File.WriteAllText(Path.Combine(dir, "README.txt"), sb.ToString());
        }
        catch (System.Exception ex)
        {
            Debug.LogWarning($"CharacterFaceController: could not write CustomFaces README: {ex.Message}");
        }
    }

    // ------------------------------------------------------------------
    // Blinking
    // ------------------------------------------------------------------

    IEnumerator BlinkLoop()
    {
        while (true)
        {
            // A float Random.Range can return either bound, so the wait lies within min to max
            // inclusive.
            float wait = Random.Range(minBlinkInterval, maxBlinkInterval);
            yield return new WaitForSeconds(wait);

            // A missing image skips this blink but keeps the loop running.
            if (eyesImage == null) continue;

            eyesImage.sprite = eyeBlink;
            yield return new WaitForSeconds(blinkDuration);
            // Checked again because the image can be destroyed during the blink.
            if (eyesImage == null) continue;
            // Before the first stats change there are no resting eyes yet; the neutral ones stand in.
            eyesImage.sprite = _restingEyes != null ? _restingEyes : eyeNeutral;
        }
    }

    /// <summary>Switches the portrait background at random from the face list.</summary>
    void NewFace()
    {
        if (faces == null || faces.Count == 0 || faceImage == null)
        {
            Debug.LogWarning($"CharacterFaceController: faces/faceImage not assigned on {name}; cannot pick a new face.");
            return;
        }
        // The pick can repeat the current face.
        faceImage.sprite = faces[Random.Range(0, faces.Count)];
    }
}
