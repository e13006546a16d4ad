/*
 * Spawns effect prefabs at the origin and labels the current one by number and name. Start spawns
 * Effect[i]; Z and X step i down or up, wrapping between 0 and 51, then spawn that effect, and C
 * spawns the current one again.
 */
using UnityEngine;
using TMPro;

public class csShowAllEffect : MonoBehaviour {
	
	//特效：弹药补充Ammunition、生命恢复Health recovery 、冻结Freezing、护盾Shield。
	//在面板显示了 特效中文名Name 
	public string[] EffectName;
	//在面板添加特效预设体拖入Effect中
	public Transform[] Effect;
	//摁键盘XZC可切换下一个特效
	public TextMeshProUGUI Text1;
	public int i;
	
	void Start () {
		Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
	}
	  void Update() {
		
		if(Text1!=null)
		{
			// Numbering is one-based, so i = 0 shows as 1.
			Text1.text = (i+1).ToString()+":"+EffectName[i];
			
		}
		if(Input.GetKeyDown(KeyCode.Z))
		{
			
			if(i>0)
			{
				
				i--;
				Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
			}
			else
			{
				i=51;
				Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
			}
		}
		if(Input.GetKeyDown(KeyCode.X))
		{
			if(i<51)
			{
				
				i++;
				
				Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
			}
			else
			{
				i=0;
				Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
			}
		}
		if(Input.GetKeyDown(KeyCode.C))
		{
				Instantiate(Effect[i], new Vector3(0, 0, 0), Quaternion.identity);
			
		}
	  }
}
