using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
{
	public static T Instance { get; private set; }

	private void Awake()
	{
		Instance = (T)this;
		OnAwake();
	}

	protected virtual void OnAwake()
	{
	}
}
