using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class FpsDisplayer : MonoBehaviour
{
	private float m_fElTime;
	private int m_cntFrame;    //Just a frame counter
	private float m_fCurFPS;

	void Start()
	{
		
	}

	void Update()
	{
		//Increment the current frame count
		m_cntFrame++;
		m_fElTime += Time.deltaTime;

			//See if it's been 1 second
			if (m_fElTime >= 1f)
			{
			//Get the FPS as a float
			float fps = m_cntFrame / m_fElTime;

			GetComponent<Text>().text = string.Format("fps : {0}", (int)fps);

			//reset time
			m_fElTime = 0f;
			//reset our frame count
			m_cntFrame = 0;
		}
	}
}
