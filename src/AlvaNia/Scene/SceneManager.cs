/*
 * A singleton that runs a server-driven scene change. GotoScene stores the target map and
 * callbacks and sends packet 769. The handler that InitGameScene registers for packet 770 then
 * fires the before-callback, loads terrain and the scene, and passes on the after-callback and
 * progress callback. InitGameScene must run first, or packet 770 is never handled.
 */
using System;
using AlvaNia.Net;
using AlvaNia.Events;
using MsgPack;

namespace AlvaNia.Scene
{
	public class SceneManager
	{
		private static SceneManager _ins = new SceneManager();
		private string _curMapId;
		private string _curMapSceneId;
		private Action afterSceneChangeCallback;
		private Action beforeSceneChangeCallback;
		private Action<float> onSceneChangeProgress;

		public static SceneManager GetIns()
		{
			return _ins;
		}

		public string curMapSceneId
		{
			get { return _curMapSceneId; }
		}

		public void InitGameScene()
		{
			TcpGameClient.GetIns().AddDataPacketListener(770, Cmd0x0302Handler);
		}

		public void GotoScene(string id, int ln, string map, Action beforeCallBack, Action callBack, Action<float> onProgress,int tf)
		{
			_curMapSceneId = map;
			afterSceneChangeCallback = callBack;
			beforeSceneChangeCallback = beforeCallBack;
			onSceneChangeProgress = onProgress;

			MessagePackObjectDictionary msgDic = new MessagePackObjectDictionary();
			msgDic.Add((MessagePackObject)"tsi", (MessagePackObject)id);
			// ln is sent only when nonzero; tsi and tf are always sent.
			if (ln != 0) {
				msgDic.Add((MessagePackObject)"ln", (MessagePackObject)ln);
			}
			msgDic.Add((MessagePackObject)"tf", (MessagePackObject)tf);
			MessagePackObject val = new MessagePackObject(msgDic);
			TcpGameClient.GetIns().SendBytes(769, MsgPackSerializeHelp.Serialize(val));
		}

		private void Cmd0x0301Handler(Event evt)
		{
			NetDataEvent nde = (NetDataEvent)evt;
			TcpGameClient.GetIns().RemoveDataPacketListener(769, Cmd0x0301Handler);
			if (!nde.isError) {

			}
		}

		private void Cmd0x0302Handler(Event evt)
		{
			NetDataEvent nde = (NetDataEvent)evt;
			if (!nde.isError) {
				_curMapId = (string)nde.body["tsi"];
				if (beforeSceneChangeCallback != null) {
					beforeSceneChangeCallback();
				}	
				InitScene(_curMapId);
			}
		}

		private void InitScene(string id)
		{
			// Terrain and scene load by the map name stored in GotoScene, not by the tsi value
			// read from the packet.
			MapTerrain.GetInstance().InitTerrain(_curMapSceneId);

			SceneLoader.instance.GotoScene(_curMapSceneId, afterSceneChangeCallback, onSceneChangeProgress);
			// The stored callbacks are cleared so each GotoScene's callbacks are used once. An
			// error packet leaves them in place until the next GotoScene replaces them.
			afterSceneChangeCallback = null;
			beforeSceneChangeCallback = null;
			onSceneChangeProgress = null;
		}

		public void SetLightActive(bool active)
		{
            SceneLoader.instance.SetLightActive(active);
		}

	}
}
