/*
 * Stand-in for the part of the Windows COM runtime (ole32) and of the thread message queue
 * (user32, kernel32) that a COM local server calls, for running it under Mono, which has
 * neither. It keeps the class objects registered in this process and a message queue per
 * thread; a class object registered for single use serves one client only. It is not COM: no
 * other process, no marshalling, no windows.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/syscall.h>
#include <unistd.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct IUnknown IUnknown;
typedef struct {
	HRESULT (*QueryInterface)(IUnknown *self, const GUID *iid, void **object);
	uint32_t (*AddRef)(IUnknown *self);
	uint32_t (*Release)(IUnknown *self);
} IUnknownVtbl;
struct IUnknown { IUnknownVtbl *vtbl; };

#define S_OK 0
#define CO_E_OBJNOTREG ((HRESULT)0x800401FB)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define REGCLS_MULTIPLEUSE 1
#define REGCLS_MULTI_SEPARATE 2
#define REGCLS_SUSPENDED 4
#define WM_QUIT 0x0012

typedef struct ClassObject {
	GUID clsid;
	IUnknown *object;
	uint32_t cookie;
	int suspended;
	int singleUse, used;
	struct ClassObject *next;
} ClassObject;

typedef struct {
	void *hwnd;
	uint32_t message;
	uintptr_t wParam;
	intptr_t lParam;
	uint32_t time;
	int32_t x, y;
} MSG;

typedef struct Message {
	MSG msg;
	struct Message *next;
} Message;

typedef struct Queue {
	uint32_t thread;
	Message *first, *last;
	pthread_cond_t arrived;
	struct Queue *next;
} Queue;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static ClassObject *classes;
static uint32_t lastCookie;
static Queue *queues;

/* ole32 */

HRESULT CoRegisterClassObject(const GUID *clsid, IUnknown *object, uint32_t context, uint32_t flags, uint32_t *cookie)
{
	ClassObject *entry = calloc(1, sizeof(ClassObject));
	if (!entry) return E_OUTOFMEMORY;
	object->vtbl->AddRef(object);
	pthread_mutex_lock(&lock);
	entry->clsid = *clsid;
	entry->object = object;
	entry->cookie = *cookie = ++lastCookie;
	entry->suspended = (flags & REGCLS_SUSPENDED) != 0;
	entry->singleUse = (flags & (REGCLS_MULTIPLEUSE | REGCLS_MULTI_SEPARATE)) == 0;
	entry->next = classes;
	classes = entry;
	pthread_mutex_unlock(&lock);
	return S_OK;
}

HRESULT CoResumeClassObjects(void)
{
	pthread_mutex_lock(&lock);
	for (ClassObject *entry = classes; entry; entry = entry->next) entry->suspended = 0;
	pthread_mutex_unlock(&lock);
	return S_OK;
}

HRESULT CoRevokeClassObject(uint32_t cookie)
{
	IUnknown *object = NULL;
	pthread_mutex_lock(&lock);
	for (ClassObject **entry = &classes; *entry; entry = &(*entry)->next) {
		if ((*entry)->cookie == cookie) {
			ClassObject *revoked = *entry;
			*entry = revoked->next;
			object = revoked->object;
			free(revoked);
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	if (!object) return CO_E_OBJNOTREG;
	object->vtbl->Release(object);
	return S_OK;
}

/* Hands a client the class object registered for clsid, as the interface it asks for. */
HRESULT CoGetClassObject(const GUID *clsid, uint32_t context, void *serverInfo, const GUID *iid, void **object)
{
	IUnknown *found = NULL;
	*object = NULL;
	pthread_mutex_lock(&lock);
	for (ClassObject *entry = classes; entry; entry = entry->next) {
		if (!entry->suspended && !entry->used && memcmp(&entry->clsid, clsid, sizeof(GUID)) == 0) {
			entry->used = entry->singleUse;
			found = entry->object;
			found->vtbl->AddRef(found);
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	if (!found) return REGDB_E_CLASSNOTREG;
	HRESULT result = found->vtbl->QueryInterface(found, iid, object);
	found->vtbl->Release(found);
	return result;
}

/* kernel32 and user32: a message queue for each thread */

uint32_t GetCurrentThreadId(void)
{
	return (uint32_t)syscall(SYS_gettid);
}

/* Called with the lock held. */
static Queue *QueueOf(uint32_t thread)
{
	Queue *queue;
	for (queue = queues; queue; queue = queue->next) {
		if (queue->thread == thread) return queue;
	}
	queue = calloc(1, sizeof(Queue));
	if (!queue) return NULL;
	queue->thread = thread;
	pthread_cond_init(&queue->arrived, NULL);
	queue->next = queues;
	queues = queue;
	return queue;
}

int32_t PostThreadMessage(uint32_t thread, uint32_t message, uintptr_t wParam, intptr_t lParam)
{
	Message *item = calloc(1, sizeof(Message));
	if (!item) return 0;
	item->msg.message = message;
	item->msg.wParam = wParam;
	item->msg.lParam = lParam;
	pthread_mutex_lock(&lock);
	Queue *queue = QueueOf(thread);
	if (!queue) {
		pthread_mutex_unlock(&lock);
		free(item);
		return 0;
	}
	if (queue->last) queue->last->next = item; else queue->first = item;
	queue->last = item;
	pthread_cond_signal(&queue->arrived);
	pthread_mutex_unlock(&lock);
	return 1;
}

/* Waits for the next message of the calling thread; false once it is WM_QUIT. */
int32_t GetMessage(MSG *msg, void *hwnd, uint32_t filterMin, uint32_t filterMax)
{
	pthread_mutex_lock(&lock);
	Queue *queue = QueueOf(GetCurrentThreadId());
	if (!queue) {
		pthread_mutex_unlock(&lock);
		return -1;
	}
	while (!queue->first) pthread_cond_wait(&queue->arrived, &lock);
	Message *item = queue->first;
	queue->first = item->next;
	if (!queue->first) queue->last = NULL;
	pthread_mutex_unlock(&lock);
	*msg = item->msg;
	free(item);
	return msg->message != WM_QUIT;
}

/* No keyboard and no windows here: nothing to translate or to dispatch to. */
int32_t TranslateMessage(const MSG *msg)
{
	return 0;
}

intptr_t DispatchMessage(const MSG *msg)
{
	return 0;
}
