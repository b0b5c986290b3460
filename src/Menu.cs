using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu : MonoBehaviour
{

    public TextMesh bestScore;

    // Start is called before the first frame update
    void Start()
    {
        // Shows 0 when no best score has been saved yet.
        bestScore.text = PlayerPrefs.GetInt("ScoreBest").ToString("N0");
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space))
        {
            SceneManager.LoadScene("Game");
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
