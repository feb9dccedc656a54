// Stands in for UnityEngine (Unity engine runtime): Behaviour (a component that can be enabled/disabled).
namespace UnityEngine {
	public class Behaviour : Component {
		bool _enabled = true;
		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && mb.awoken && !destroyed && gameObject.activeInHierarchy && !gameObject.isAsset)
					PlayerLoop.SetEnabledState(mb, value);
			}
		}
	}
}
