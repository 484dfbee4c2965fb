/*
 * A drag-to-clean mini-game. After StartGame, holding the left mouse button moves this object to
 * the cursor. While it stays more than 0.1 units from its rest point, a coroutine counts whole
 * seconds into cleanTimer and fades the dirt spots. At 5 seconds it hides the spots, calls
 * MiniGameCompleted on gameManager's ChoiceManager and ends; releasing the button or returning to
 * rest resets the count.
 */
using UnityEngine;
using System.Collections;

public class ClothMiniGame : MonoBehaviour
{
    public SpriteRenderer clothRenderer;
    public GameObject gameManager;
    public GameObject[] dirtSpots;

    private bool canMove = false;
    private Vector3 startPosition;
    private bool isMoving = false;
    private float cleanTimer = 0f;
    private float totalCleanTime = 5f;
    private bool cleaningCompleted = false;

    void Start()
    {
        // The position at Start is the rest point; the cloth snaps back there on release, and
        // distance from it decides whether dragging counts.
        startPosition = transform.position;

        if (clothRenderer != null)
        {
            clothRenderer.enabled = false;
        }
    }

    void Update()
    {
        if (!canMove) return;

        if (Input.GetMouseButton(0))
        {
            Vector3 mousePos = Input.mousePosition;
            // ScreenToWorldPoint needs a depth, here 10 units in front of the main camera; the
            // result's z is then flattened to 0.
            mousePos.z = 10f;
            Vector3 worldPos = Camera.main.ScreenToWorldPoint(mousePos);

            transform.position = new Vector3(worldPos.x, worldPos.y, 0);

            if (Vector3.Distance(transform.position, startPosition) > 0.1f)
            {
                if (!isMoving)
                {
                    isMoving = true;
                    // A timer still waiting from an earlier drag is stopped, so no second counts twice.
                    StopAllCoroutines();
                    StartCoroutine(CleaningTimer());
                }
            }
            else
            {
                // Coming back within 0.1 units of rest counts as not moving, so the count drops to
                // 0 and the waiting timer adds nothing.
                isMoving = false;
                cleanTimer = 0f;
            }
        }
        else
        {
            transform.position = startPosition;
            isMoving = false;
            cleanTimer = 0f;
        }
    }

    IEnumerator CleaningTimer()
    {
        while (isMoving && cleanTimer < totalCleanTime && !cleaningCompleted)
        {
            // Each pass waits a whole second and counts it only if dragging is still on, so five
            // counted seconds, not five elapsed ones, complete the game.
            yield return new WaitForSeconds(1f);

            if (isMoving)
            {
                cleanTimer += 1f;
                UpdateDirtTransparency();

                if (cleanTimer >= totalCleanTime)
                {
                    CompleteCleaning();
                }
            }
        }
    }

    void UpdateDirtTransparency()
    {
        if (dirtSpots == null) return;

        // Alpha falls linearly with counted seconds; at 2 of 5 it is 1 - 2/5 = 0.6.
        float transparency = 1f - (cleanTimer / totalCleanTime);

        foreach (GameObject dirtSpot in dirtSpots)
        {
            if (dirtSpot != null && dirtSpot.activeSelf)
            {
                SpriteRenderer renderer = dirtSpot.GetComponent<SpriteRenderer>();
                if (renderer != null)
                {
                    Color color = renderer.color;
                    color.a = transparency;
                    renderer.color = color;
                }
            }
        }
    }

    void CompleteCleaning()
    {
        // Set first so the timer loop stops; EndGame below also turns off dragging and hides the
        // cloth.
        cleaningCompleted = true;

        foreach (GameObject dirtSpot in dirtSpots)
        {
            if (dirtSpot != null)
            {
                dirtSpot.SetActive(false);
            }
        }

        if (gameManager != null)
        {
            ChoiceManager manager = gameManager.GetComponent<ChoiceManager>();
            if (manager != null)
            {
                manager.MiniGameCompleted();
            }
        }

        EndGame();
    }

    public void StartGame()
    {
        // Resets the count and flags and makes every dirt spot active and fully opaque again, so
        // the game can be replayed.
        canMove = true;
        cleaningCompleted = false;
        cleanTimer = 0f;
        isMoving = false;

        if (clothRenderer != null)
        {
            clothRenderer.enabled = true;
        }

        transform.position = startPosition;

        if (dirtSpots != null)
        {
            foreach (GameObject dirtSpot in dirtSpots)
            {
                if (dirtSpot != null)
                {
                    dirtSpot.SetActive(true);
                    SpriteRenderer renderer = dirtSpot.GetComponent<SpriteRenderer>();
                    if (renderer != null)
                    {
                        Color color = renderer.color;
                        color.a = 1f;
                        renderer.color = color;
                    }
                }
            }
        }
    }

    public void EndGame()
    {
        canMove = false;

        if (clothRenderer != null)
        {
            clothRenderer.enabled = false;
        }
    }
}
