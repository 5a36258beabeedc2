/*
 * Holds a farm's gold reward and claimed flag, and its button handler passes this object to the
 * game logic to collect the gold.
 */
using UnityEngine;

public class FarmGold : MonoBehaviour
{
    [HideInInspector]
    public bool m_received = false;
    public int m_reward = 10;

    // Use this for initialization
    void Start()
    {

    }

    public void on_btn_gain_gold()
    {
        KgGameLogic.instance().add_gold_from_farm(this.gameObject);
    }
}
