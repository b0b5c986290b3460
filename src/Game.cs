/*
 * Runs one round of a column-stacking dodge game: each row is a column of pooled block objects
 * whose visible height is currentLength, and the player stands on top of one column. Start gives
 * every column one coloured block and starts StartFallDelayed, which picks a column through
 * GetRandomRow, shows a translucent preview, waits nextFallTime, then calls StartFall. Update
 * animates that drop, calls IncreaseRow when it lands and starts the next StartFallDelayed, so at
 * most one block is in flight. Update also adds score each frame, moves the player on A/D, and
 * ends the round when the player's column is full.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Game : MonoBehaviour
{
    public Color[] colours;
    public ScreenShake screenShake;
    public AudioSource[] audioSources;

    /// <summary>
    /// Seconds a falling block takes to travel from local y -4 to -1; nextFallTime is the wait
    /// between the preview appearing and the drop starting.
    /// </summary>
    public float fallTime;
    public float nextFallTime;

    public TextMesh scoreText;
    /// <summary>
    /// Incremented once per frame in Update while the round runs.
    /// </summary>
    private int currentScore = 0;

    //------------------------------------------------------------------------------
    [Serializable]
    public class Row
    {
        /// <summary>
        /// Pool of blocks for this column; its length is the column's capacity, and reaching it
        /// under the player ends the round.
        /// </summary>
        public GameObject[] blockObjects;

        public GameObject fallingObject;
        public GameObject fadeBlock;

        /// <summary>
        /// Parallel to blockObjects; index 0 always holds the most recently landed colour.
        /// </summary>
        public Color[] blockColours;

        [HideInInspector]
        public float fallingBlockTime = 0f;
        [HideInInspector]
        public bool isFallingBlock = false;

        /// <summary>
        /// Number of visible blocks; the player's height on this column is currentLength - 1.
        /// </summary>
        [HideInInspector]
        public int currentLength = 1;
    }
    public Row[] rows;

    [Serializable]
    public class Player
    {
        public GameObject playerObject;
        public ParticleSystem explodeObject;
        public int currentRow = 0;
    }
    public Player player;
    //------------------------------------------------------------------------------

    private Color fallColour;

    private bool isGameOver = false;

    private void Start()
    {
        for(int r = 0; r < rows.Length; r++)
        {
            // Only slot 0 is filled here, matching the starting currentLength of 1.
            rows[r].blockColours = new Color[rows[r].blockObjects.Length];

            Color fillCol = colours[UnityEngine.Random.Range(0, colours.Length)];
            SetColour(rows[r].blockObjects[0], fillCol);
            rows[r].blockColours[0] = fillCol;
        }

        player.currentRow = UnityEngine.Random.Range(0, rows.Length);
        SetPlayerPosition(player.currentRow, 0);

        StartCoroutine(StartFallDelayed());
    }

    private void SetPlayerPosition(int rowID, int rowHeight)
    {
        // Row index maps to x and height to y: row 3 at height 1 gives (-5, -3, -0.4).
        player.playerObject.transform.position = new Vector3(-8 + rowID, -4 + rowHeight, -0.4f);
    }

    private void SetColour(GameObject blockObject, Color newCol)
    {
        MeshRenderer meshRend = blockObject.GetComponentInChildren<MeshRenderer>();
        // Emission and base colour are set together so the block glows in its own colour.
        meshRend.material.SetColor("_EmissionColor", newCol);
        meshRend.material.SetColor("_Color", newCol);
    }

    //------------------------------------------------------------------------------

    #region Random/Delayed Fall
    private int GetRandomRow()
    {
        int playerRowSize = rows[player.currentRow].currentLength;
        // A neighbour counts as touching when it is at least two taller, which is the height the
        // player cannot step onto; player column 3 beside a column of 5 gives 5 - 3 = 2, so true.
        bool hasRowBelowTouchingPlayer = player.currentRow > 0 ? rows[player.currentRow - 1].currentLength - playerRowSize >= 2 : false;
        bool hasRowAboveTouchingPlayer = player.currentRow < rows.Length - 1 ? rows[player.currentRow + 1].currentLength - playerRowSize >= 2 : false;

        if (hasRowBelowTouchingPlayer || hasRowAboveTouchingPlayer)
        {
            // Values 0 to 74 of the 100 give a 75% chance to drop onto the player's own column.
            if(UnityEngine.Random.Range(0, 100) < 75)
                return player.currentRow;
        }

        // Values 66 to 99 give a 34% chance of picking a column near the player.
        if(UnityEngine.Random.Range(0, 100) > 65)
        {
            //Ensure our row length isnt at the maximum value
            int desiredRow = 0;
            do
            {
                // The integer upper bound is exclusive, so this picks from currentRow - 4 to
                // currentRow + 3 inside the array; currentRow 2 with 10 rows gives 0 to 5. Full
                // columns are rerolled.
                desiredRow = UnityEngine.Random.Range(
                    Mathf.Clamp(player.currentRow - 4, 0, rows.Length),
                    Mathf.Clamp(player.currentRow + 4, 0, rows.Length));
            } while (rows[desiredRow].currentLength >= rows[desiredRow].blockObjects.Length);

            return desiredRow;
        }

        //Ensure our row length isnt at the maximum value
        int randomRow = 0;
        do
        {
            // Any column may be chosen, with the same reroll of full columns.
            randomRow = UnityEngine.Random.Range(0, rows.Length);
        } while (rows[randomRow].currentLength >= rows[randomRow].blockObjects.Length);

        return randomRow;
    }
    private IEnumerator StartFallDelayed()
    {
        int nextRow = GetRandomRow();

        rows[nextRow].fadeBlock.SetActive(true);
        // fallColour is shared with IncreaseRow, which reads it when this block lands.
        fallColour = colours[UnityEngine.Random.Range(0, colours.Length)];
        SetColour(rows[nextRow].fallingObject, fallColour);
        // The preview uses the same colour at alpha 0.4.
        SetColour(rows[nextRow].fadeBlock, new Color(fallColour.r, fallColour.g, fallColour.b, 0.4f));
        yield return new WaitForSeconds(nextFallTime);

        StartFall(nextRow);
    }
    #endregion
    //------------------------------------------------------------------------------

    #region Game Over
    private IEnumerator EndAnimation()
    {
        // Hides each column's falling and preview objects and its blocks with a 10 ms pause per
        // block, plays a sound per column, then loads the Menu scene after 0.2 s.
        for (int r = 0; r < rows.Length; r++)
        {


            rows[r].fadeBlock.SetActive(false);
            rows[r].fallingObject.SetActive(false);

            // Starts at 15 and skips indices past the column length.
            for (int b= 15; b >= 0; b--)
            {
                if(b < rows[r].blockObjects.Length)
                {
                    rows[r].blockObjects[b].SetActive(false);
                    yield return new WaitForSeconds(0.01f);
                }
            }

            audioSources[3].Play();
        }
        yield return new WaitForSeconds(0.2f);

        SceneManager.LoadScene("Menu");
    }
    #endregion
    //------------------------------------------------------------------------------

    #region Movement

    private void IncreaseRow(int rowID)
    {
        // Grows the column by one and pushes fallColour in at index 0, shifting older colours up:
        // [A, B] becomes [new, A, B].
        Row selectedRow = rows[rowID];
        selectedRow.currentLength++;

        // Keeps the player standing on the new top.
        if (player.currentRow == rowID)
            SetPlayerPosition(player.currentRow, rows[player.currentRow].currentLength - 1);

        // Object 0 is recoloured before the loop, which stops at index 1 and so never overwrites
        // it.
        SetColour(selectedRow.blockObjects[0], fallColour);
        for (int i = 0; i < selectedRow.currentLength; i++)
            selectedRow.blockObjects[i].SetActive(true);

        for (int i = selectedRow.currentLength - 1; i >= 1; i--)
        {
            selectedRow.blockColours[i] = selectedRow.blockColours[i - 1];
            SetColour(selectedRow.blockObjects[i], selectedRow.blockColours[i]);
            selectedRow.blockObjects[i].SetActive(true);
        }
        // Written after the loop because the loop copies the old blockColours[0] into slot 1.
        selectedRow.blockColours[0] = fallColour;
    }
    private void DecreaseRow(int rowID)
    {
        Row selectedRow = rows[rowID];
        selectedRow.currentLength--;

        if (player.currentRow == rowID) 
            SetPlayerPosition(player.currentRow, rows[player.currentRow].currentLength - 1);

        // After the decrement, currentLength indexes the block that was just removed.
        selectedRow.blockObjects[selectedRow.currentLength].SetActive(false);
        for (int i = selectedRow.currentLength - 1; i >= 1; i--)
        {
            selectedRow.blockColours[i] = selectedRow.blockColours[i - 1];
            SetColour(selectedRow.blockObjects[i], selectedRow.blockColours[i]);
            selectedRow.blockObjects[i].SetActive(true);
        }
    }

    private void StartFall(int rowID)
    {
        Row row = rows[rowID];
        // Resetting the timer makes Update restart the drop from y -4.
        row.fallingBlockTime = 0f;
        row.isFallingBlock = true;
        
        row.fallingObject.transform.localPosition = new Vector3(0, Mathf.Lerp(-4f, -1f, row.fallingBlockTime), 0);
        row.fallingObject.SetActive(true);
    }
    #endregion
    //------------------------------------------------------------------------------
    private void Update()
    {
        if(!isGameOver)
        {
            currentScore++;
            scoreText.text = currentScore.ToString("N0");

            //Game over!
            if (rows[player.currentRow].currentLength >= rows[player.currentRow].blockObjects.Length)
            {
                audioSources[1].Play();
                player.explodeObject.transform.position = player.playerObject.transform.position - new Vector3(0, 1f, 0);
                player.explodeObject.Play();
                player.playerObject.SetActive(false);

                // Cancels any pending StartFallDelayed so no new block drops during the end
                // animation.
                StopAllCoroutines();
                StartCoroutine(EndAnimation());

                // PlayerPrefs.GetInt returns 0 when the key is absent, so the first round always
                // stores its score.
                if(currentScore > PlayerPrefs.GetInt("ScoreBest"))
                {
                    PlayerPrefs.SetInt("ScoreBest", currentScore);
                    PlayerPrefs.Save();
                }


                // Blocks every later Update from doing work, including rerunning this check.
                isGameOver = true;
                return;
            }

            //Move player left
            if(Input.GetKeyDown(KeyCode.A))
            {
                if(player.currentRow > 0)
                {
                    // The move is allowed when the neighbour is at most one taller; any lower
                    // column is allowed. Heights 4 beside 3 pass, 5 beside 3 do not.
                    if (rows[player.currentRow - 1].currentLength - rows[player.currentRow].currentLength <= 1)
                    {
                        audioSources[0].pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                        audioSources[0].Play();
                        screenShake.ShakeScreenRandom(0.2f);

                        player.currentRow--;
                        SetPlayerPosition(player.currentRow, rows[player.currentRow].currentLength - 1);
                    }
                }
            }
            //Move player right
            if (Input.GetKeyDown(KeyCode.D))
            {
                if (player.currentRow < rows.Length - 1)
                {
                    // Same height rule as the left move.
                    if (rows[player.currentRow + 1].currentLength - rows[player.currentRow].currentLength <= 1)
                    {
                        audioSources[0].pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                        audioSources[0].Play();
                        screenShake.ShakeScreenRandom(0.2f);

                        player.currentRow++;
                        SetPlayerPosition(player.currentRow, rows[player.currentRow].currentLength - 1);
                    }
                }
            }

            for (int r = 0; r < rows.Length; r++)
            {
                Row row = rows[r];

                if (row.isFallingBlock)
                {
                    if (row.fallingBlockTime < fallTime)
                    {
                        row.fallingBlockTime += Time.deltaTime;
                        // Dividing by fallTime maps progress to 0 to 1; with fallTime 0.5, after
                        // 0.25 s y is -2.5.
                        row.fallingObject.transform.localPosition = new Vector3(0, Mathf.Lerp(-4f, -1f, row.fallingBlockTime / fallTime), 0);
                    }
                    else
                    {
                        // The capacity check keeps IncreaseRow from indexing past the pool.
                        if (row.currentLength < row.blockObjects.Length)
                        {
                            audioSources[2].pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                            audioSources[2].Play();
                            screenShake.ShakeScreenRandom(0.1f);

                            IncreaseRow(r);
                        }
                        row.isFallingBlock = false;
                        row.fallingObject.SetActive(false);
                        row.fadeBlock.SetActive(false);

                        // Chaining the next fall here is what keeps the drops going one after
                        // another.
                        StartCoroutine(StartFallDelayed());
                    }
                }
            }
        }
    }
    //------------------------------------------------------------------------------
}
