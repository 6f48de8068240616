/*
 * Stand-in for the Krakatoa and Vesuvius card drivers (Krakatoa_DLL_Driver.dll and
 * Vesuvius_DLL_Driver.dll), which simulates two cards in memory; it is not the real driver, and on
 * a machine with a card the real driver DLLs take its place. Built with -DKRAKATOA it exports the
 * WD_Driver_* entry points, else the WD_Vesuvius_* ones. Each card has a 256-byte memory for each
 * request mode and a 4096-byte loop-back queue: what is sent is queued, and Get_Data reads it
 * back. Get_Data's isMeasuredData is accepted and not used.
 */
#include <stdint.h>
#include <string.h>

#if defined(__i386__)
#define CALLCONV __attribute__((stdcall))
#else
#define CALLCONV
#endif

#ifdef KRAKATOA
#define FN(name) WD_Driver_##name
#define NULL_FUNCTION_POINTER 15
#else
#define FN(name) WD_Vesuvius_##name
#define NULL_FUNCTION_POINTER 10
#endif

#define EXPORT int32_t CALLCONV

enum
{
    STATUS_OK = 0,
    NO_WD_HANDLE = 1,
    NOT_REG_CARD = 7,
    NOT_DETECT_CARD_ITEMS = 8,
    READ_ERR = 11,
    WRITE_ERR = 12,
    CARD_ALREADY_REGISTER = 13
};

#define NUM_CARDS 2
#define MEMORY_SIZE 256
#define QUEUE_SIZE 4096
#define DEVICE_INFO_WORDS 36
#define STUB_VERSION 1.5f

typedef void (CALLCONV *HandleDataCallback)(uint32_t devIdx);

struct card
{
    int registered;
    uint8_t memory[3][MEMORY_SIZE];
    uint8_t queue[QUEUE_SIZE];
    int32_t queued;
    HandleDataCallback callback;
};

static int driver_open;
static int32_t num_found;
static struct card cards[NUM_CARDS];

/* The card at idx when the driver is open and the card registered, else NULL and *status set. */
static struct card *registered_card(uint32_t idx, int32_t *status)
{
    if (!driver_open)
    {
        *status = NO_WD_HANDLE;
        return NULL;
    }
    if (idx >= (uint32_t)num_found || !cards[idx].registered)
    {
        *status = NOT_REG_CARD;
        return NULL;
    }
    return &cards[idx];
}

/* The byte at addr in the memory that requestMode (0xfe, 0xfd or 0xfc) selects on a registered
 * card, else NULL and *status set, to badAccess for another mode or an address past the memory. */
static uint8_t *memory_byte(uint32_t idx, int32_t requestMode, uint32_t addr, int32_t *status,
                            int32_t badAccess)
{
    struct card *c = registered_card(idx, status);
    if (c == NULL)
        return NULL;
    if (requestMode < 0xfc || requestMode > 0xfe || addr >= MEMORY_SIZE)
    {
        *status = badAccess;
        return NULL;
    }
    return &c->memory[0xfe - requestMode][addr];
}

/* Appends the parts to the card's queue, all or nothing, then calls its callback if any. */
static int32_t queue_and_notify(uint32_t idx, const uint8_t *head, uint32_t headBytes,
                                const uint8_t *data, uint32_t numBytes)
{
    int32_t status;
    struct card *c = registered_card(idx, &status);
    if (c == NULL)
        return status;
    if ((uint64_t)headBytes + numBytes > (uint64_t)(QUEUE_SIZE - c->queued))
        return WRITE_ERR;
    if (headBytes > 0)
        memcpy(c->queue + c->queued, head, headBytes);
    c->queued += headBytes;
    if (numBytes > 0)
        memcpy(c->queue + c->queued, data, numBytes);
    c->queued += numBytes;
    if (c->callback != NULL)
        c->callback(idx);
    return STATUS_OK;
}

EXPORT FN(EnumerateDevices)(int32_t *NumDevices)
{
    driver_open = 1;
    num_found = NUM_CARDS;
    *NumDevices = num_found;
    return STATUS_OK;
}

EXPORT FN(FinishEnumerateDevices)(void)
{
    if (!driver_open)
        return NO_WD_HANDLE;
    memset(cards, 0, sizeof cards);
    driver_open = 0;
    num_found = 0;
    return STATUS_OK;
}

EXPORT FN(RegisterDevice)(uint32_t idx)
{
    if (!driver_open)
        return NO_WD_HANDLE;
    if (idx >= (uint32_t)num_found)
        return NOT_DETECT_CARD_ITEMS;
    if (cards[idx].registered)
        return CARD_ALREADY_REGISTER;
    cards[idx].registered = 1;
    return STATUS_OK;
}

EXPORT FN(UnRegisterDevice)(uint32_t idx)
{
    int32_t status;
    struct card *c = registered_card(idx, &status);
    if (c == NULL)
        return status;
    memset(c, 0, sizeof *c);
    return STATUS_OK;
}

EXPORT FN(GetDeviceInfo)(uint32_t idx, uint32_t *DeviceInfo)
{
    int32_t status;
    if (registered_card(idx, &status) == NULL)
        return status;
    for (uint32_t i = 0; i < DEVICE_INFO_WORDS; i++)
        DeviceInfo[i] = (idx + 1) * 0x100 + i;
    return STATUS_OK;
}

EXPORT FN(Write_Byte)(uint32_t idx, int32_t requestMode, uint32_t addr, uint8_t *data)
{
    int32_t status;
    uint8_t *stored = memory_byte(idx, requestMode, addr, &status, WRITE_ERR);
    if (stored == NULL)
        return status;
    *stored = *data;
    return STATUS_OK;
}

EXPORT FN(Read_Byte)(uint32_t idx, int32_t requestMode, uint32_t addr, uint8_t *data)
{
    int32_t status;
    uint8_t *stored = memory_byte(idx, requestMode, addr, &status, READ_ERR);
    if (stored == NULL)
        return status;
    *data = *stored;
    return STATUS_OK;
}

EXPORT FN(Get_Data)(uint32_t idx, uint8_t *data, int32_t *numBytes, uint32_t isMeasuredData)
{
    int32_t status;
    struct card *c = registered_card(idx, &status);
    (void)isMeasuredData;
    if (c == NULL)
        return status;
    if (*numBytes < 0)
        return READ_ERR;
    if (*numBytes > c->queued)
        *numBytes = c->queued;
    memcpy(data, c->queue, *numBytes);
    c->queued -= *numBytes;
    memmove(c->queue, c->queue + *numBytes, c->queued);
    return STATUS_OK;
}

#ifdef KRAKATOA
/* Command and MsgId go into the queue as 4 little-endian bytes each, ahead of any data. */
static int32_t send_message(uint32_t Command, uint32_t MsgId, uint32_t idx,
                            const uint8_t *data, uint32_t numBytes)
{
    uint8_t head[8];
    for (int i = 0; i < 4; i++)
    {
        head[i] = (uint8_t)(Command >> (8 * i));
        head[4 + i] = (uint8_t)(MsgId >> (8 * i));
    }
    return queue_and_notify(idx, head, sizeof head, data, numBytes);
}

EXPORT FN(Send_Msg)(uint32_t Command, uint32_t MsgId, uint32_t idx)
{
    return send_message(Command, MsgId, idx, NULL, 0);
}

EXPORT FN(Send_MsgData)(uint32_t Command, uint32_t MsgId, uint32_t idx, uint8_t *data, uint32_t numBytes)
{
    return send_message(Command, MsgId, idx, data, numBytes);
}
#else
EXPORT FN(Send_Data)(uint32_t idx, uint8_t *data, uint32_t numBytes)
{
    return queue_and_notify(idx, NULL, 0, data, numBytes);
}
#endif

EXPORT FN(Set_IRQ_CallBack)(uint32_t idx, HandleDataCallback handler)
{
    int32_t status;
    struct card *c = registered_card(idx, &status);
    if (c == NULL)
        return status;
    if (handler == NULL)
        return NULL_FUNCTION_POINTER;
    c->callback = handler;
    return STATUS_OK;
}

float CALLCONV FN(Device_Driver_Version)(void)
{
    return STUB_VERSION;
}
