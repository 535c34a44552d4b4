/*
 * Keeps one SubPool per prefab path and routes spawn and return requests to it, so GameObjects are
 * reused instead of recreated. A pool is made on the first Spawn of its path. Returning an object
 * finds its pool by asking each pool whether it holds that object.
 */
using System.Collections.Generic;
using UnityEngine;
namespace DigitalColoring
{
    /// <summary>
    /// 对象池管理器
    /// </summary>
    public class PoolManager : BaseManager
    {
        private Dictionary<string, SubPool> allPools;
        public PoolManager(GlobalControl globalControl) : base(globalControl)
        {
            //实例化对象
            allPools = new Dictionary<string, SubPool>();
        }
        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }
        /// <summary>
        /// 取出对象
        /// </summary>
        public GameObject Spawn(string fullName, Transform parent = null)
        {
            // A path seen for the first time gets its pool created here.
            if (!allPools.ContainsKey(fullName))
            {
                allPools.Add(fullName, new SubPool(fullName));
            }
            return allPools[fullName].Spawn(parent);
        }
        public void UnSpawn(GameObject go)
        {
            SubPool subPool = null;
            // Linear search over all pools; the first pool whose Contains reports the object owns
            // it.
            foreach (SubPool item in allPools.Values)
            {
                if (item.Contains(go))
                {
                    subPool = item;
                    break;
                }
            }
            subPool.UnSpawn(go);
        }
        public void UnSpawnAll()
        {
            foreach (SubPool item in allPools.Values)
            {
                item.UnSpawnAll();
            }
        }
        public void UnSpawnAll(string fullName)
        {
            // The path must already have been spawned at least once; otherwise the indexer throws
            // KeyNotFoundException.
            allPools[fullName].UnSpawnAll();
        }
    }
}
