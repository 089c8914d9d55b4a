using UnityEngine;

namespace Allavex.Framework.Core
{
    // 싱글톤으로 동작하기 위한 Generic 클래스, 데이터 처리 및 관리를 한다, ( In Main Thread )
    // Func_Init() 메서드가 꼭 Awake()에서 호출되야됨, 메인 스레드에서 데이터 초기화 처리
    public abstract class GP_MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        protected static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) // 세팅된 인스턴스가 없을 때 인스턴스를 참조함, 이미 세팅되어 있다면 건너뜀
                {
                    // The lookup is lazy. Instance can be read before any Awake, and stays null if
                    // no object of T exists.
                    instance = FindFirstObjectByType(typeof(T)) as T;

                    if (instance != null)
                    {
                        // 자식노드로 설정된 경우에는 DontDestroyOnLoad 작동하지 않으므로 최상위 GameObject로 이동시켜서 설정
                        if (instance.transform.parent != null)
                        {
                            instance.transform.SetParent(null);
                        }

                        DontDestroyOnLoad(instance);
                    }
                }

                return instance;
            }
        }

        private void Awake()
        {
            if (instance != null)
            {
                // 인스턴스가 새로 씬에 가져와지는 것보다 이미 존재하는 경우 새로 가져온 인스턴스 파괴
                if (instance != this)
                {
                    // The duplicate is destroyed before Func_Init, so only the kept instance
                    // initializes.
                    Destroy(gameObject);
                }
                else
                {
                    // Reached when an earlier Instance read already found this object.
                    Func_Init();
                }
            }
            else
            {
                // 인스턴스가 없으면 Instance 프로퍼티로 참조한 뒤 초기화
                instance = Instance;

                // 먼저 찾은 다른 오브젝트가 인스턴스가 되었다면 이 오브젝트는 파괴
                if (instance != this)
                {
                    Destroy(gameObject);
                    return;
                }

                Func_Init();
            }
        }

        protected abstract void Func_Init();

        protected virtual void OnDestroy()
        {
            if (instance == this)
            {
                // Clearing lets the next Instance read search the scene again.
                instance = default(T);
            }
        }
    }
}
