using UnityEngine;

public class RateController : MonoBehaviour
{

    public GameObject popup;
    // Start is called before the first frame update
    void Start()
    {
        // Only an exact count of 15 shows the prompt, so it appears on that one launch.
        if(DataManager.GetGamesPlayed() == 15)
        {
            popup.SetActive(true);
        }else
        {
            popup.SetActive(false);
        }
    }

    public void Yes()
    {
        // This opens the store page and closes the prompt.
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.PelbeLio.TwistyRoad");
        popup.SetActive(false);
    }
    public void No()
    {
        popup.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
   
}
