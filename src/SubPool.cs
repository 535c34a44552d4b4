/*
 * Pools instances of one prefab loaded from Resources by path. Spawn reuses the first inactive
 * instance in the list, or instantiates a new one, then parents and activates it. UnSpawn and
 * UnSpawnAll deactivate instances and move them back under a holder object that belongs to this
 * pool. Nothing here removes an instance from the list, so it only grows.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DigitalColoring
{
    public class SubPool
    {
        public string ObjFullName { get; private set; }

        private GameObject objPrefab;
        private List<GameObject> objectsList;
        private Transform defaultParent;

        public SubPool(string fullName)
        {
            this.ObjFullName = fullName;

            // A missing prefab is logged, but construction continues.
            objPrefab = Resources.Load<GameObject>(fullName);
            if (objPrefab == null)
            {
                Debug.LogError("resources is not find:" + fullName);
            }

            objectsList = new List<GameObject>();
            // Holder for idle instances, named after the path and created as a new scene object
            // for each SubPool.
            defaultParent = new GameObject("_defaultParent-" + fullName).transform;
        }


        /// <summary>
        /// 取出单个对象
        /// </summary>
        /// <param name="parent">挂载对象</param>
        /// <returns>需要使用的对象</returns>
        public GameObject Spawn(Transform parent = null)
        {
            GameObject spawnObject = null;

            //遍历集合中所有对象
            foreach (GameObject go in objectsList)
            {
                // Inactive means free: activeSelf is the only record of whether an instance is in
                // use.
                if (!go.activeSelf)
                {
                    spawnObject = go;
                    break;
                }
            }

            if (spawnObject == null)
            {
                spawnObject = GameObject.Instantiate(objPrefab);
                objectsList.Add(spawnObject);
            }

            spawnObject.transform.SetParent(parent ?? defaultParent, false);
            spawnObject.SetActive(true);

            return spawnObject;
        }

        /// <summary>
        /// 回收对象
        /// </summary>
        public void UnSpawn(GameObject go)
        {
            // Objects from other pools are rejected with a log and left untouched.
            if (!objectsList.Contains(go))
            {
                Debug.LogError("当前池不包含该对象");
                return;
            }

            go.SetActive(false);
            go.transform.SetParent(defaultParent, false);
        }

        public void UnSpawnAll()
        {
            foreach (GameObject go in objectsList)
            {
                if (!go.activeSelf) { continue; }

                go.SetActive(false);
                go.transform.SetParent(defaultParent, false);
            }
        }

        public bool Contains(GameObject go)
        {
            return objectsList.Contains(go);
        }
    }
}
