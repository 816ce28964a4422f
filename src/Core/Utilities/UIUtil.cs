/*
 * Static helpers for NGUI and uGUI screens. They look up children and components when the
 * component type arrives as a string, parent objects, and load and recycle UI prefabs and textures
 * through Resourcer. They also project world points into the 2D UI camera and drive the materials,
 * particle systems and render queues of effects. Most Component overloads forward to the
 * GameObject overload of the same name, using that component's GameObject. The filtering helpers
 * compare a string with the runtime type's short Name, so namespaces and base types play no part.
 * The _crossType table lets GetComponent add a missing component by name.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

namespace Core.Utilities
{
		/// <summary>
		/// UIUtil
		/// </summary>
		public class UIUtil
		{
				// 控件类型表
				private static IDictionary<string, Type> _crossType = new Dictionary<string, Type> () {
			{"UILabel", typeof(UILabel)},
			{"UISprite", typeof(UISprite)},
			{"UIButton", typeof(UIButton)},
			{"UIToggle", typeof(UIToggle)},
			{"UITexture", typeof(UITexture)},
			{"UIInput", typeof(UIInput)},
			{"UIScrollView", typeof(UIScrollView)},
			{"UISlider", typeof(UISlider)},
			{"UIScrollBar", typeof(UIScrollBar)},
			{"UIPlayTween", typeof(UIPlayTween)},
			{"UITable", typeof(UITable)},
			// ugui
			{"Text", typeof(Text)},
			{"Image", typeof(Image)},
			{"Button", typeof(Button)},
			{"Transform", typeof(Transform)},
			// other
			{"AsynPhalanx",typeof(AsynPhalanx)},
			{"LuaUIEventListener",typeof(LuaUIEventListener)},
			{"MyUICenterOnChild",typeof(MyUICenterOnChild)},
			{"BoxCollider", typeof(BoxCollider)},
			{"Avatar", typeof(Avatar)},
			{"UITextList", typeof(UITextList)},
		};
		
		//texture 
		private static string textureFormat;
		
		/// <summary>
		/// Resource path pattern used by RecycleTexture; a texture named "bg" is recycled as
		/// "Texture/bg".
		/// </summary>
		static UIUtil ()
		{
			 textureFormat = "Texture/{0}";
		}
		
		/// <summary>
		/// Forwards to the GameObject overload on the component's own GameObject, as do the other
		/// Component overloads here except the Find-based GetChildByName.
		/// </summary>
		public static Component[] GetChildrenByName (Component parent, string component, string prefix, int minIndex, int maxIndex)
		{
			return GetChildrenByName (parent.gameObject, component, prefix, minIndex, maxIndex);
		}
		
		public static Component[] GetChildrenByName (Component parent, string component, string prefix, int minIndex, int maxIndex, bool deep)
		{
			return GetChildrenByName (parent.gameObject, component, prefix, minIndex, maxIndex, deep);
		}
		
		public static Component[] GetChildrenByName (Component parent, string component, params string[] names)
		{
			return GetChildrenByName (parent.gameObject, component, names);
		}
		
		public static Component[] GetChildrenByName (Component parent, string component, bool deep, params string[] names)
		{
			return GetChildrenByName (parent.gameObject, component, deep, names);
		}
		
		/// <summary>
		/// Transform.Find checks direct children, or follows a slash-separated path such as "a/b";
		/// it returns null when nothing matches.
		/// </summary>
		public static Transform GetChildByName (Component parent, string name)
		{
				return parent.transform.Find (name);
		}
				
		public static Component GetChildByName (Component parent, string component, string name)
		{
			return GetChildByName (parent.gameObject, component, name);
		}
		
		public static Component GetChildByName (Component parent, string component, string name, bool deep)
		{
			return GetChildByName (parent.gameObject, component, name, deep);
		}

		public static Component[] GetComponents (Component it, string component)
		{
				return GetComponents (it.gameObject, component);
		}
		
		public static Component[] GetComponentsInChildren (Component it, string component)
		{
				return GetComponentsInChildren (it.gameObject, component);
		}
		
		public static Component[] GetChildrenByName (GameObject go, string component, string prefix, int minIndex, int maxIndex)
		{
			// A reversed range is an error: the method logs and returns null rather than an empty
			// array, while minIndex equal to maxIndex yields one name.
			if (minIndex > maxIndex) {
				Debug.LogError ("[UIUtil - GetChildrenByName] minIndex is upper than maxIndex.");
				return null;
			}
			
			// Names are the prefix plus the decimal index, so prefix "item" with range 1 to 3
			// gives "item1", "item2", "item3"; slot i of the result belongs to index minIndex + i.
			var names = new string[maxIndex - minIndex + 1];
			for (int i = minIndex; i <= maxIndex; i ++) {
					names [i - minIndex] = prefix + i.ToString ();
			}
			
			return GetChildrenByName (go, component, names);
		}
		
		public static Component[] GetChildrenByName (GameObject go, string component, string prefix, int minIndex, int maxIndex, bool deep)
		{
			if (minIndex > maxIndex) {
				Debug.LogError ("[UIUtil - GetChildrenByName] minIndex is upper than maxIndex.");
				return null;
			}

			// Same name building as the non-deep overload, but with deep true the result no longer
			// keeps one slot per index, as the deep names overload shows.
			var names = new string[maxIndex - minIndex + 1];
			for (int i = minIndex; i <= maxIndex; i ++) {
				names [i - minIndex] = prefix + i.ToString ();
			}

			return GetChildrenByName (go, component, deep, names);
		}
		
		public static Component[] GetChildrenByName (GameObject go, string component, params string[] names)
		{
			// One slot per name in the same order; a slot stays null when the direct child is
			// missing or lacks the component.
			Component[] children = new Component[names.Length];
			for (int i = 0; i < names.Length; i ++) {
				children [i] = GetChildByName (go, component, names [i]);
			}
		
			return children;
		}
		
		public static Component[] GetChildrenByName (GameObject go, string component, bool deep, params string[] names)
		{
			if (!deep) {	
					return GetChildrenByName (go, component, names);
			}

			// Includes go itself and inactive descendants; a component is kept when its GameObject
			// name is in names and its type's short Name equals component exactly. The result
			// holds only matches, in the order GetComponentsInChildren returns them, so its length
			// can differ from names, and several objects sharing one name all appear.
			Component[] components = go.GetComponentsInChildren<Component> (true);
			return Array.FindAll (components, (Component it) => {
				return Array.IndexOf (names, it.name) >= 0 && it.GetType ().Name == component;
			});
		}
				
		public static Transform GetChildByName (GameObject go, string name)
		{
				return go.transform.Find (name);
		}
				
		public static Component GetChildByName (GameObject go, string component, string name)
		{
			// Only a direct child or explicit path is searched; the component is then looked up by
			// its type name string.
			Transform child = go.transform.Find (name);
			if (child != null)
				return child.GetComponent (component);
			return null;
		}
		
		public static Component GetChildByName (GameObject go, string component, string name, bool deep)
		{
			if (!deep) {	
					return GetChildByName (go, component, name);
			}

			// Returns the first component, in GetComponentsInChildren order and counting inactive
			// objects and go itself, whose type short name and object name both match; null if
			// none.
			Component[] components = go.GetComponentsInChildren<Component> (true);
			return Array.Find (components, (Component it) => {
				return it.GetType ().Name == component && it.name == name;
			});
		}
		
		public static Component[] GetComponents (GameObject go, string component)
		{
			// Components on go alone; "Image" would match any class whose short name is Image,
			// whatever its namespace.
			Component[] components = go.GetComponents<Component> ();
			return Array.FindAll (components, (Component it) => {
					return it.GetType ().Name == component;
			});
		}
		
		public static Component[] GetComponentsInChildren (GameObject go, string component)
		{
			// Like GetComponents but over go and all its descendants, inactive ones included.
			Component[] components = go.GetComponentsInChildren<Component> (true);
			return Array.FindAll (components, (Component it) => {
					return it.GetType ().Name == component;
			});
		}			

		public static Component GetChildInComponents (Component[] components, string name)
		{
			// First component in the array whose GameObject carries the name; null when none does.
			return Array.Find (components, (Component it) => {
				return it.name == name;
			});	
		}

			public static void AddChild (Transform parent, Transform child)
			{
					// After reparenting, the local transform is reset so the child sits at the
					// parent's origin with its rotation and unit scale; NGUI is then told the
					// object's parent changed.
					child.parent = parent;
					child.localPosition = Vector3.zero;
					child.localRotation = Quaternion.identity;
					child.localScale = Vector3.one;
					NGUITools.MarkParentAsChanged(child.gameObject);
			}
				
			public static void AddChild (Transform parent, Transform child, int x, int y, int z)
			{
					child.parent = parent;
					// Integer coordinates become the child's local position.
					child.localPosition = new Vector3 ((float)x, (float)y, (float)z);
					child.localRotation = Quaternion.identity;
					child.localScale = Vector3.one;
			}
			
			public static GameObject GetUIGameObject (string name)
			{
				// Loads from the "GUI" group, passing the scene's 2D UI layer as the parent
				// argument; the overload below takes the parent from the caller.
				return Resourcer.Get ("GUI", name, Scene.instance.uiLayer2D);
			}
			
			public static GameObject GetUIGameObject (string name, Transform parent)
			{
				return Resourcer.Get ("GUI", name, parent);
			}
			
			public static Texture2D GetTexture (string name)
			{
				return Resourcer.GetTexture("Texture", name) as Texture2D;
			}
			
			public static Texture2D GetBGTexture (string name)
			{
				// Only names starting with "loading" or "login" are looked up, and that prefix
				// test is case-sensitive, so "Login_bg" returns null. The match against each
				// configured texture name ignores case. Any other name returns null.
				if (name.StartsWith ("loading")) {
					foreach (Texture2D tex in GameConfig.instance.listLoadBG) {
						if (name.Equals (tex.name, StringComparison.OrdinalIgnoreCase)) {
							return tex;
						}
					}
				} else if (name.StartsWith ("login")) {
					foreach (Texture2D tex in GameConfig.instance.listLoginBG) {
						if (name.Equals (tex.name, StringComparison.OrdinalIgnoreCase)) {
							return tex;
						}
					}
				}
				return null;
			}
				
			public static void RecycleTexture (string name)
			{
				Resourcer.Recycle (string.Format (textureFormat, name));
			}

			public static LuaPanel GetUI(string name)
			{
				// Returns null when the prefab could not be loaded; otherwise the object always
				// carries a LuaPanel, one being added if absent.
				GameObject go = GetUIGameObject(name);
				if (go != null) {
						LuaPanel panel = go.GetComponent<LuaPanel>();
						if (panel == null) {
								panel = go.AddComponent<LuaPanel>();						
						}
						return panel;
				}
				return null;
			}

			public static void RecycleUI (GameObject go)
			{
					// The panel's OnRecycle runs before the object goes back to Resourcer; pooling
					// is requested only when a LuaPanel exists and its canPool is true, otherwise
					// false is passed.
					LuaPanel control = go.GetComponent<LuaPanel> ();
					if (control != null) {
							control.OnRecycle ();				
					}
					Resourcer.Recycle (go, control != null && control.canPool);
			}
		
			public static Vector3 WorldToUI (Vector3 val)
			{
			var v = val;
				// Projects through the main camera to screen space, then back into the UI camera's
				// world space, flattening z to 0. If either camera is missing, the input comes
				// back unchanged.
				if (Camera.main && Scene.instance.uiCamera2D) {
					v = Camera.main.WorldToScreenPoint (v);
					v = Scene.instance.uiCamera2D.ScreenToWorldPoint (v);
					v.z = 0;
				}
				return v;
			}
			
			public static Vector3 WorldToView (Vector3 val)
			{
			var v = val;
				if (Camera.main && Scene.instance.uiCamera2D) {
					// Viewport coordinates run from 0 to 1 across the visible screen, and z is
					// cleared. Without both cameras the world point is returned unchanged.
					v = Camera.main.WorldToViewportPoint (v);
					v.z = 0;
				}
				return v;
			}
				
			public static void WorldToUI (Transform target, Transform source, float offY)
			{
				// offY is added in world units before projection, placing target that far above
				// source's position on screen.
				var v = source.position;
				v.y += offY;
				target.position = WorldToUI (v);
			}	

			public static Component GetComponent (Component it, string component)
			{
					return GetComponent (it.gameObject, component);
			}
				
			public static Component GetComponent (GameObject go, string component)
			{
					// Looks the component up by type name. When it is absent and the name is a key
					// of _crossType, a component of that type is added, so asking for "UILabel" on
					// a bare object creates a label. Names outside the table return null.
					Component view = go.GetComponent (component);
					if (view == null && _crossType.ContainsKey(component)) {
							view = go.AddComponent (_crossType [component]);
					}
					return view;
			}
			
			//设置人物阴影
			public static void SetRoleAlpha (Transform transform, float value)
			{
					// Breadth-first walk that uses the list as a queue with a read index. Only
					// descendants are changed: each pass visits the children of a listed
					// transform, and the root is never itself one of those children. Alpha above
					// 0.5 turns shadow casting and receiving on; anything lower turns them off.
					List<Transform> list = new List<Transform> ();
					int index = 0;
					bool useShadow = value > 0.5f;
					list.Add (transform);
					while (index < list.Count) {
							foreach (Transform child in list[index++]) {
									Renderer renderer = child.gameObject.renderer;
									if (renderer != null && renderer.material != null && renderer.material.HasProperty ("_Color")) {
											Color color = renderer.material.GetColor ("_Color");
											color.a = value;
											// In the editor the per-renderer material instance is
											// changed; in builds the shared material is changed,
											// so every renderer using it takes the new colour.
											if (Application.isEditor) {
													renderer.material.SetColor ("_Color", color);
											} else {
													renderer.sharedMaterial.SetColor ("_Color", color);
											}
											renderer.castShadows = useShadow;
											renderer.receiveShadows = useShadow;
									}
									list.Add (child);
							}
					}
			}
			
			public static void SetMaterialUV (UITexture texture, float x, float y)
			{
					if (texture) {
							// Moves the UV offset to (x, y) and keeps the current width and
							// height; a missing texture does nothing.
							Rect rect = texture.uvRect;
							texture.uvRect = new Rect (x, y, rect.width, rect.height);
					}
			}
			
			//设置材料属性[0,1]
			public static void SetShaderFloat (GameObject go, float value)
			{
					// Defaults the property key to "_Alpha".
					SetShaderFloat (go, "_Alpha", value);
			}				
			public static void SetShaderFloat (GameObject go, string key, float value)
			{
					// Active skinned meshes take priority. If any exist under go, every one of
					// their materials that has key is set and other renderers are ignored; only
					// when there are none does go's own renderer get the value.
					SkinnedMeshRenderer[] smrs = go.GetComponentsInChildren<SkinnedMeshRenderer> ();
					if (smrs.Length > 0) {
							for (int i = 0; i < smrs.Length; i ++) {
									Material[] materials = smrs [i].materials;
									for (int j = 0; j < materials.Length; j ++) {
											if (materials [j].HasProperty (key)) {
													materials [j].SetFloat (key, value);
											}
									}
							}
					} else if (go.renderer != null && go.renderer.material != null && go.renderer.material.HasProperty (key)) {
							go.renderer.material.SetFloat (key, value);
					}
			}
			
			// 获取一个物体及其子物体最大的粒子持续时间
			public static float GetParticleSystemLength (Transform transform)
			{
					// -1 means no finite length. It is returned when any active Animator is
					// present, when an emitting system loops, or when no active system emits.
					Animator[] animators = transform.GetComponentsInChildren<Animator>();
					if (animators.Length > 0) {
							return -1f;
					}
					
					var systems = transform.GetComponentsInChildren<ParticleSystem>();
					float len = -1f;
					foreach (var system in systems) {	
						if (system.enableEmission) {
								
							if (system.loop) {
									return -1f;
							}
							
							// Length is the start delay plus the lifetime when the rate is zero or
							// less, else plus the larger of duration and lifetime. Example: delay
							// 0.5, duration 2, lifetime 1.5 and rate 10 give 2.5; with rate 0 they
							// give 2.0. The largest value over all emitting systems is returned.
							float l = 0;
							if (system.emissionRate <= 0) {
									l = system.startDelay + system.startLifetime;
							} else {
									l = system.startDelay + Mathf.Max (system.duration, system.startLifetime);
							}
							
							if (l > len) {
									len = l;
							}
						}
					}
					return len;
			}
			
			// 根据物体的大小缩放粒子
			public static void ScaleParticleSystem (GameObject go)
			{
					// Uses the world (lossy) scale by default.
					ScaleParticleSystem (go, false);
			}								
									
			public static void ScaleParticleSystem (GameObject go, bool locals)
			{
					if (go != null) {
							// Only the x axis of the chosen scale is used. Start size, speed and
							// rotation of every system, inactive ones included, are multiplied by
							// it, so a second call scales them again.
							var scale = locals ? go.transform.localScale.x : go.transform.lossyScale.x;
							var systems = go.GetComponentsInChildren<ParticleSystem> (true);
							for (int index = systems.Length - 1; index >= 0; index --) {
									if (systems [index] == null) {
											continue;
									}
									systems [index].startSize *= scale;
									systems [index].startSpeed *= scale;
									systems [index].startRotation *= scale;
							}
					}
			}
			
			public static void ScaleParticleSystem (GameObject go, float scale)
			{
				if (go != null) {
						var systems = go.GetComponentsInChildren<ParticleSystem>(true);
						// sc is the ratio from the current local x scale to the requested one.
						// Example: localScale.x 2 and scale 1 give sc 0.5, which halves the
						// particle values and the transform scale, so x ends at 1.
						var sc = 1f / go.transform.localScale.x * scale;
						foreach (var system in systems) {
								system.startSize *= sc;
								system.startSpeed *= sc;
								system.startRotation *= sc;
						}
						go.transform.localScale *= sc;
				}
			}

			// 设置物体材料颜色
			public static void SetGameObjectTintColor (GameObject go, Color color)
			{
					if (go != null) {
							List<Transform> list = new List<Transform> ();
							int index = 0;
							// Same breadth-first walk as SetRoleAlpha, so the root's own renderer
							// is left alone.
							list.Add (go.transform);
							while (index < list.Count) {
									    foreach (Transform transform in list[index++]) {
                    Renderer renderer = transform.gameObject.renderer;
                    if (renderer != null && renderer.material != null && renderer.material.HasProperty("_TintColor")) {
                        Color tintcolor = renderer.material.GetColor("_TintColor");
                        // Takes the new red, green and blue but keeps the material's current tint
                        // alpha.
                        tintcolor = new Color(color.r, color.g, color.b, tintcolor.a);
                        if (Application.isEditor) {
                            renderer.material.SetColor("_TintColor", tintcolor);
                        } else {
                            renderer.sharedMaterial.SetColor("_TintColor", tintcolor);
                        }
                    }
                    list.Add(transform);
                }
							}
					}
			}
			
			// 播放物体的粒子效果
			public static void PlayParticleSystem (GameObject go)
			{
					if (go != null) {
							// Particle systems, their children and animators are included even
							// when inactive; animator speed 1 restores normal playback.
							var systems = go.GetComponentsInChildren<ParticleSystem> (true);
							var animators = go.GetComponentsInChildren<Animator> (true);
							        
							foreach (var system in systems) {
									system.Play (true);
							}
							foreach (var animator in animators) {
									animator.speed = 1;
							}
					}
			}

			// 停止物体的粒子效果
			public static void StopParticleSystem (GameObject go)
			{
					if (go != null) {
							var systems = go.GetComponentsInChildren<ParticleSystem> (true);
							foreach (var system in systems) {
									// Simulate to time 0 with children rewinds each system to its
									// start and leaves it paused; animators are not touched here.
									system.Simulate (0, true);
							}
					}
			}

			// 暂停物体的粒子效果
			public static void PauseParticleSystem (GameObject go)
			{
					if (go != null) {
							var systems = go.GetComponentsInChildren<ParticleSystem> (true);
							var animators = go.GetComponentsInChildren<Animator> (true);
                        
							foreach (var system in systems) {
									// Particles freeze in place and animators stop through speed
									// 0; ResumeParticleSystem undoes both.
									system.Pause(true);
							}
							foreach (var animator in animators) {
									animator.speed = 0;
							}
					}
			}  

			// 恢复物体的粒子效果
			public static void ResumeParticleSystem (GameObject go)
			{
					if (go != null) {
							var systems = go.GetComponentsInChildren<ParticleSystem> (true);
							var animators = go.GetComponentsInChildren<Animator> (true);
                        
							// Identical to PlayParticleSystem: Play on a paused system continues
							// from where it stopped.
							foreach (var system in systems) {
									system.Play (true);
							}
							foreach (var animator in animators) {
									animator.speed = 1;
							}
					}
			}
			
			public static void RemoveAllChildren (Transform transform)
			{
					if (transform != null) {
							// Children are walked from last to first by index; Object.Destroy
							// takes effect at the end of the frame.
							for (int i = transform.childCount - 1 ; i >= 0 ; i--) {
									UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
							}
					}
			}

			public static void RestGrid (GameObject gridGo)
			{
					if (gridGo != null) {
							// The scroll view is expected on the grid's parent. Its position is
							// reset before the grid lays out its cells at once.
							UIScrollView scroll = gridGo.transform.parent.GetComponent<UIScrollView> ();
							if (scroll) {
									scroll.ResetPosition ();
							}
							UIGrid grid = gridGo.GetComponent<UIGrid> ();
							if (grid) {
									grid.repositionNow = true;
									grid.Reposition ();
							}
					}
			}
			
			public static void AddEffectAnchor (GameObject go, int offset)
			{
					// No target widget is passed to EffectUIDepthAnchor.
					AddEffectAnchor (go, null, offset);
			}
			
			public static void AddEffectAnchor (GameObject go, UIWidget target, int offset)
			{
					EffectUIDepthAnchor.AddAnchor (go, target, offset);
			}
			
			public static void SetEffectByGo (GameObject go)
			{
					// A fixed render queue value, applied to every renderer under go.
					int EFFECT_DEPTH = 4001;
					SetEffectOrder (go, EFFECT_DEPTH);
			}
			
			public static void SetEffectOrder (GameObject go, UIWidget widget)
			{
					SetEffectOrder (go, widget, 1);
			}	
			
			public static void SetEffectOrder (GameObject go, UIWidget widget, int offset)
			{
				if (go != null) {
					UIPanel targetPanel = null;
					// The render queue is offset plus a base: the widget's draw call queue when it
					// has one, else its panel's starting queue. Example: a panel starting queue of
					// 3000 and offset 1 give 3001. With no widget, or no panel found, offset alone
					// is used.
					int renderQ = offset;
					if (widget != null) {
							if (widget.drawCall != null) {
									renderQ += widget.drawCall.renderQueue;
							} else {
									if (widget.panel != null) {
											targetPanel = widget.panel;
									} else {
											// Without a direct panel reference, walks up through
											// parent widgets until a UIPanel is reached.
											MonoBehaviour pMono = widget.parent;
											while (pMono != null) {
													if (pMono is UIWidget) {
															pMono = ((UIWidget)pMono).parent;
													} else if (pMono is UIPanel) {
															targetPanel = (UIPanel)pMono;
															pMono = null;
													}
											}
									}
											
									if (targetPanel != null) {
											renderQ += targetPanel.startingRenderQueue;
									}
							}
					}
						
					SetEffectOrder (go, renderQ);
				}
			}

			public static void SetEffectOrder (GameObject go, int offset)
			{
				if (go != null) {
						// Writes the absolute queue on every renderer's material, inactive
						// children included.
						Renderer[] renders = go.GetComponentsInChildren<Renderer> (true);
						if (renders != null) {
								for (int index = 0; index < renders.Length; index ++) {
										if (renders [index].material != null) {
												renders [index].material.renderQueue = offset;
										}
								}
						}
				}
			}
			
			public static GameObject GetUIEffect (string path, Transform parent, UIWidget widget)
			{
					return GetUIEffect (path, parent, widget, 1);
			}
			
			public static GameObject GetUIEffect (string path, Transform parent, UIWidget widget, int offset)
			{
					// Loads the effect from the "Effect/UIEffect" group under parent, then anchors
					// its depth to widget with the given offset; the shorter overload uses offset
					// 1.
					GameObject effect = Resourcer.Get ("Effect/UIEffect", path, parent);
					AddEffectAnchor (effect, widget, offset);
					return effect;
			}
			
			public static void SetUISpriteName (GameObject spriteGo, string name)
			{
				// Does nothing when the object has no UISprite.
				UISprite sprite = spriteGo.GetComponent<UISprite>();
				if (sprite) {
						sprite.spriteName = name;
				}
			}
			
			public static UICamera GetMainUICamera ()
			{
					// Finds the UI camera by the fixed path "UIRootPrefab/Camera".
					var go = GameObject.Find ("UIRootPrefab/Camera");
					return go.GetComponent <UICamera> ();
			}
			
			public static void UpdateAnchorsAllChildren (GameObject go)
			{
					// Updates anchors on every widget under go, inactive ones included.
					var widgets = go.GetComponentsInChildren<UIWidget> (true);
					for (int index = widgets.Length - 1; index >= 0; index--) {
							widgets [index].UpdateAnchors ();
					}
			}
			
			// 调整高度
			public static void AdjustHeight (UIWidget sp, int w = 0)
			{
				// Sets the width to w, or to the native width when w is below 1, and scales the
				// height to keep the aspect ratio. Example: a 200x100 texture with w 50 gives
				// aspect 0.25 and height 25; the cast truncates fractions. UISprite uses its atlas
				// sprite's size; other widget types and missing textures leave the widget
				// unchanged.
				if (!sp || !sp.mainTexture) {
					return;
				}
				
				float aspect = 1.0f;
				
				if (sp is UITexture) {
						if (w < 1) {
								w = sp.mainTexture.width;
						} 
						sp.width = w;
						aspect = w * 1f / sp.mainTexture.width;
						sp.height = (int)(sp.mainTexture.height * aspect);
				} else if (sp is UISprite) {
					var sprite = sp as UISprite;
					var atlasSprite = sprite.GetAtlasSprite ();
					if (atlasSprite != null) {
							if (w < 1) {
									w = atlasSprite.width;
							}
							sp.width = w;
							aspect = w * 1f / atlasSprite.width;
							sp.height = (int)(atlasSprite.height * aspect);
					}
				}
			}
				
		}
}
