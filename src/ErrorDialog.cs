using System;
using UnityEngine;
using UnityEngine.UI;

public class ErrorDialog : SingletonMonoBehaviour<ErrorDialog>
{
	[SerializeField] private Text _message = null;

	private Action _onOk;
	private Action _onClose;

	protected override void OnAwake()
	{
		SetActive(false);
	}

	public void SetError(string message, Action onOk, Action onClose)
	{
		_message.text = message;
		_onOk = onOk;
		_onClose = onClose;
		SetActive(true);
	}

	public void SetActive(bool value)
	{
		gameObject.SetActive(value);
	}

	public void OnOkClick()
	{
		_onOk?.Invoke();
	}

	public void OnCloseClick()
	{
		_onClose?.Invoke();
	}
}
