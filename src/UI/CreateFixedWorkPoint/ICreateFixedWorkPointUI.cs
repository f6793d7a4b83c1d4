/*
 * Contract for a view that holds X, Y and Z as text, is shown by ShowUI, and raises events on
 * close and when a work point is requested.
 */
namespace Valrizo.T4I.Labs.UI.CreateFixedWorkPoint
{
	internal interface ICreateFixedWorkPointUI
	{
		event OnCloseHandler OnClose;
		event OnCreateWorkpointHandler OnCreateWorkpoint;

		string X { get; set; }
		string Y { get; set; }
		string Z { get; set; }
		void ShowUI();
	}

    public delegate void OnCloseHandler(object sender, OnCloseHandlerArgs args);
    public delegate void OnCreateWorkpointHandler(object sender, OnCreateWorkpointHandlerArgs args);
}
