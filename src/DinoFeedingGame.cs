using UnityEngine;

/// <summary>
/// This is the feeding mini-game. A and D move the dino, the food falls, and once enough is caught
/// the round ends and hands back to ChoiceManager.
/// </summary>
public class DinoFeedingGame : MonoBehaviour
{
    public GameObject gameManager;
    public SpriteRenderer dinoRenderer;
    public GameObject[] foodItems;

    public float moveSpeed = 5f;
    public float fallSpeed = 3f;
    public int foodToCatch = 3;
    /// <summary>
    /// Food closer to the dino than catchDistance is caught; food lower than bottomY is missed.
    /// </summary>
    public float catchDistance = 1f;
    public float bottomY = -5f;

    private bool isPlaying = false;
    private int caughtCount = 0;
    private Vector3[] foodStartPositions;

    void Start()
    {
        // The food's places in the scene are the top it falls from.
        foodStartPositions = new Vector3[foodItems.Length];
        for (int i = 0; i < foodItems.Length; i++)
        {
            foodStartPositions[i] = foodItems[i].transform.position;
        }

        ShowGame(false);
    }

    void Update()
    {
        if (!isPlaying) return;

        Vector3 dinoPos = transform.position;
        if (Input.GetKey(KeyCode.A))
        {
            dinoPos.x -= moveSpeed * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.D))
        {
            dinoPos.x += moveSpeed * Time.deltaTime;
        }
        transform.position = dinoPos;

        for (int i = 0; i < foodItems.Length; i++)
        {
            Vector3 foodPos = foodItems[i].transform.position;
            foodPos.y -= fallSpeed * Time.deltaTime;
            foodItems[i].transform.position = foodPos;

            if (Vector3.Distance(foodPos, dinoPos) < catchDistance)
            {
                caughtCount++;
                foodItems[i].transform.position = foodStartPositions[i];

                if (caughtCount >= foodToCatch)
                {
                    EndGame();
                    return;
                }
            }
            else if (foodPos.y < bottomY)
            {
                // Missed food is not counted, it just falls again.
                foodItems[i].transform.position = foodStartPositions[i];
            }
        }
    }

    public void StartGame()
    {
        isPlaying = true;
        caughtCount = 0;

        for (int i = 0; i < foodItems.Length; i++)
        {
            foodItems[i].transform.position = foodStartPositions[i];
        }

        ShowGame(true);
    }

    /// <summary>
    /// The first round leads to Kirill's story. Later rounds bring back the dialogue panel at the
    /// feed intro's last line, where Space starts another round.
    /// </summary>
    void EndGame()
    {
        isPlaying = false;
        ShowGame(false);

        if (gameManager != null)
        {
            ChoiceManager manager = gameManager.GetComponent<ChoiceManager>();
            if (manager != null)
            {
                if (PlayerPrefs.GetInt("FirstExitCompleted", 0) == 0)
                {
                    PlayerPrefs.SetInt("FirstExitCompleted", 1);
                    PlayerPrefs.Save();
                    manager.StartKirillStory();
                }
                else
                {
                    manager.dialoguePanel.SetActive(true);
                }
            }
        }
    }

    public void ResetGameProgress()
    {
        isPlaying = false;
        caughtCount = 0;
        ShowGame(false);
    }

    void ShowGame(bool show)
    {
        dinoRenderer.enabled = show;

        foreach (GameObject food in foodItems)
        {
            food.SetActive(show);
        }
    }
}
