namespace CalraTo.Viewer.AssetBundles
{
    /// <summary>
    /// Keeps the viewer's asset-bundle manager (and the bundles it caches) in the scene.
    /// </summary>
    public class AssetBundleManagerBehaviour : Singleton<AssetBundleManagerBehaviour>
    {
        private AssetBundleManager m_Manager;

        /// <summary>
        /// Created on first access and kept for the life of this component.
        /// </summary>
        public AssetBundleManager Manager => m_Manager ?? (m_Manager = new AssetBundleManager());
    }
}
