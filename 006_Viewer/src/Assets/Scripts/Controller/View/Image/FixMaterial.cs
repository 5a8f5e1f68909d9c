using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RequireComponent keeps a RawImage on this object, so the GetComponent call in Start finds one.
/// </summary>
[RequireComponent(typeof(RawImage))]
public class FixMaterial : MonoBehaviour
{
    private RawImage m_Image {get; set;}
	// Use this for initialization
    private void Start()
    {
        m_Image = GetComponent<RawImage>();
    }
	// Update is called once per frame
    private void Update()
    {

    }

    void SetMaterialCorrectlly()
    {
        
    }

    void OnDestroy()
    {
    }
}
