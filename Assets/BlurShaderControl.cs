/*
 * Eases the material's _Size value toward maxBlur while blurred is set, and back toward minBlur
 * when cleared, at twice blurSpeed per second.
 */
using UnityEngine;

public class BlurShaderControl : MonoBehaviour {
	
	Material _blurMat;

	public float minBlur;
	public float maxBlur = 10;
	public float blurSpeed = 3;
	public bool _blurred;
	float _blur;
	
	void Awake()
	{
		_blurMat = renderer.material;	
	}
	
	public bool blurred
	{
		get { return _blurred; }
		set { _blurred = value; }
	}
	
	void Update()
	{
		if (_blurred && _blur < maxBlur)
		{
			_blur += Time.deltaTime * blurSpeed * 2;
			_blurMat.SetFloat("_Size", _blur);
		}
		else if (!_blurred && _blur > minBlur)
		{
			_blur -= Time.deltaTime * blurSpeed * 2;
			_blurMat.SetFloat("_Size", _blur);
		}
	}
}
