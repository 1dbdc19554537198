/* Stand-in for SyncCoreIntegration.dll, the native cloud sync library that 004 Sync/ binds
   (SyncCore, CollectionListModelCs, SyncAppStateWrapper). The cloud service and its sign-in can't
   be had: this library never asks for a token and never signs in. It keeps the state the callers
   hand it and read back (sync cores, app states, collection list models and their listeners);
   nothing is uploaded or downloaded, a list model that is asked to load ends in its error state,
   and there is no purchase URL. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* CollectionListModelState / CollectionListModelEvent (both long on the managed side). */
enum { LIST_INITIAL = 0, LIST_PARTIALLY_LOADED = 1, LIST_LOADING = 2, LIST_COMPLETE = 3, LIST_ERROR = 4 };
enum { LIST_ITEMS_DID_CHANGE = 0, LIST_STATE_DID_CHANGE = 1 };

#define MAX_LISTENERS 16

typedef void (*list_event_fn)(intptr_t context, int64_t event);
typedef void (*app_state_event_fn)(intptr_t context, int32_t event);

typedef struct {
    int64_t id;
    intptr_t context;
    void *callback;
} listener;

typedef struct {
    listener items[MAX_LISTENERS];
    int64_t next_id;
} listener_set;

typedef struct {
    int64_t state;
    listener_set listeners;
} collection_list_model;

typedef struct {
    int quota_error_was_notified;
    listener_set listeners;
} app_state;

typedef struct {
    int signed_in;
    collection_list_model collections;
} sync_core;

static int s_initialized;

static int64_t add_listener(listener_set *set, intptr_t context, void *callback)
{
    int i;
    for (i = 0; i < MAX_LISTENERS; i++) {
        if (set->items[i].callback == NULL) {
            set->items[i].id = ++set->next_id;
            set->items[i].context = context;
            set->items[i].callback = callback;
            return set->items[i].id;
        }
    }
    return 0;
}

static void remove_listener(listener_set *set, int64_t id)
{
    int i;
    for (i = 0; i < MAX_LISTENERS; i++)
        if (set->items[i].callback != NULL && set->items[i].id == id)
            memset(&set->items[i], 0, sizeof(listener));
}

/* ---- SyncCore ---- */

void SyncCoreInitialize(void *self, const uint16_t *logFilePath, void *mainQueueDispatcher, void *timerCreate,
                        void *timerRelease, void *timerCancel, const uint16_t *userAgent, void *errorLogger)
{
    s_initialized = 1;
}

void SyncCoreDeinitialize(void)
{
    s_initialized = 0;
}

/* The callbacks into the model that follow these arguments are left unread (cdecl: the caller
   cleans up) and never called: with no sign-in there is nothing to sync. */
void *SyncCoreCreate(void *self, const uint16_t *subscriberUUID, const uint16_t *documentFilePath,
                     const uint16_t *profileId, const uint16_t *originalsPath)
{
    sync_core *core = (sync_core *)calloc(1, sizeof(sync_core));
    if (core != NULL) {
        core->signed_in = 0;
        core->collections.state = LIST_INITIAL;
    }
    return core;
}

void SyncCoreDelete(void *syncCore)
{
    free(syncCore);
}

void SyncCoreVariantChangeHandler(void *syncCore, const char *collectionUUID, const char *variantUUID)
{
    /* Not signed in: no change is sent. */
}

void SyncCoreCollectionDidChange(void *syncCore, const char *collectionUUID)
{
    /* Not signed in: no change is sent. */
}

int32_t SyncCoreIsApplyingSyncChange(void *syncCore)
{
    return 0;
}

void *SyncCoreGetSyncState(void *syncCore)
{
    return syncCore == NULL ? NULL : &((sync_core *)syncCore)->collections;
}

void *SyncCoreGetSyncManager(void *syncCore)
{
    return syncCore == NULL ? NULL : &((sync_core *)syncCore)->collections;
}

void SyncCoreRemoveRawsFromCloud(void *syncCore)
{
    /* Not signed in: nothing is stored in the cloud. */
}

const char *COSyncCoreGetPurchaseURL(void)
{
    return NULL;
}

/* ---- app state ---- */

void *SyncCoreGetAppState(void)
{
    return calloc(1, sizeof(app_state));
}

void SyncCoreAppStateRelease(void *appState)
{
    free(appState);
}

int32_t SyncCoreAppStateGetQuotaErrorWasNotified(void *appState)
{
    return appState == NULL ? 0 : ((app_state *)appState)->quota_error_was_notified;
}

intptr_t SyncCoreSyncAppStateAddListener(void *appState, intptr_t context, app_state_event_fn callback)
{
    if (appState == NULL) return 0;
    return (intptr_t)add_listener(&((app_state *)appState)->listeners, context, (void *)callback);
}

intptr_t SyncCoreSyncAppStateRemoveListener(void *appState, int64_t identifier)
{
    if (appState != NULL) remove_listener(&((app_state *)appState)->listeners, identifier);
    return 0;
}

/* ---- collection list model ---- */

void SyncCoreCollectionListModelRelease(void *model)
{
    /* The model belongs to its sync core and goes with SyncCoreDelete. */
}

int64_t SyncCoreCollectionListModelAddListener(void *model, intptr_t context, list_event_fn callback)
{
    if (model == NULL) return 0;
    return add_listener(&((collection_list_model *)model)->listeners, context, (void *)callback);
}

void SyncCoreCollectionListModelRemoveListener(void *model, int64_t identifier)
{
    if (model != NULL) remove_listener(&((collection_list_model *)model)->listeners, identifier);
}

/* Loading needs a signed-in account: the model goes to its error state and tells its listeners. */
void SyncCoreCollectionListModelLoadMoreItems(void *model)
{
    collection_list_model *m = (collection_list_model *)model;
    int i;
    if (m == NULL || m->state == LIST_ERROR) return;
    m->state = LIST_ERROR;
    for (i = 0; i < MAX_LISTENERS; i++)
        if (m->listeners.items[i].callback != NULL)
            ((list_event_fn)m->listeners.items[i].callback)(m->listeners.items[i].context, LIST_STATE_DID_CHANGE);
}

int64_t SyncCoreCollectionListModelGetState(void *model)
{
    return model == NULL ? LIST_ERROR : ((collection_list_model *)model)->state;
}

uint64_t SyncCoreCollectionListModelGetItemsCount(void *model)
{
    return 0;
}

const char *SyncCoreCollectionListModelGetItemAtIndex(void *model, int64_t index)
{
    return NULL;
}

const char *SyncCoreCollectionListModelGetUuidAtIndex(void *model, int64_t index)
{
    return NULL;
}

/* Creating a cloud collection needs a signed-in account. */
void *SyncCoreCollectionListModelCreateCollectionNamed(void *model, const char *name)
{
    return NULL;
}
