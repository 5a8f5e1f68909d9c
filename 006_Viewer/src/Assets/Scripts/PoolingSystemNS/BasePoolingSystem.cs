/*
 * Keeps a queue of inactive prefab instances, parented under the pool's own object, and hands them
 * out on request. Awake builds the queue before calling Initialize, so subclass setup can fill it,
 * for example by running AddObjects as a coroutine. GetAsync takes the oldest queued instance, or
 * instantiates one when the queue is empty. ReturnToPool deactivates an instance, re-parents it
 * and queues it again. The RectTransform variant parents with worldPositionStays false, so UI
 * elements keep their local values under the pool.
 */
using CalraTo.PoolingSystemNS.Utils;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.PoolingSystemNS
{
    public abstract class PoolingSystem<T> : Singleton<PoolingSystem<T>> where T : Component
    {
        /// <summary>
        /// Template that every pooled instance is cloned from; it can be assigned in the Inspector.
        /// </summary>
        [SerializeField] protected T m_ObjectPrefab;
        protected Queue<T> m_PooledObjects { get; set; }
        public override void Awake()
        {
            base.Awake();
            m_PooledObjects = new Queue<T>();
            Initialize();
        }
        protected virtual void Initialize()
        {
        }
        /// <summary>
        /// Objects come back inactive and still parented under the pool, whether dequeued or newly
        /// created, so the caller activates and re-parents them.
        /// </summary>
        public virtual async Task<T> GetAsync()
        {
            if (m_PooledObjects.Count > 0)
            {
                return m_PooledObjects.Dequeue();
            }
            else
            {
                return CreateObject();
            }
        }
        public virtual void ReturnToPool(T pooledObject)
        {
            pooledObject.gameObject.SetActive(false);
            pooledObject.transform.parent = this.transform;
            pooledObject.gameObject.Clear();
            m_PooledObjects.Enqueue(pooledObject);
        }
        /// <summary>
        /// Each pass instantiates one object and then yields, so a batch of 20 run as a coroutine
        /// is spread over 20 steps instead of one.
        /// </summary>
        protected virtual IEnumerator AddObjects(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var pooledObject = CreateObject();
                m_PooledObjects.Enqueue(pooledObject);
                yield return null;
            }
        }
        private T CreateObject()
        {
            var pooledObject = Instantiate(m_ObjectPrefab);
            pooledObject.transform.parent = this.transform;
            pooledObject.gameObject.SetActive(false);
            return pooledObject;
        }
    }


    public class RectTransformPoolingSystem<T> : PoolingSystem<T> where T : Component
    {
        protected override IEnumerator AddObjects(int count)
        {
            for (int i = 0; i < count; i++)
            {
                var pooledObject = Instantiate(m_ObjectPrefab);
                RectTransform rt = pooledObject.GetComponent<RectTransform>();
                rt.SetParent(this.transform);
                pooledObject.gameObject.SetActive(false);
                m_PooledObjects.Enqueue(pooledObject);
                yield return null;
            }
        }
        public override void ReturnToPool(T pooledObject)
        {
            RectTransform rt = pooledObject.GetComponent<RectTransform>();
            rt.SetParent(this.transform, false);
            pooledObject.gameObject.Clear();
            pooledObject.gameObject.SetActive(false);
            m_PooledObjects.Enqueue(pooledObject);
        }
    }
}
