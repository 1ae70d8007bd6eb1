/* Stand-in for the vendor's ADS DLL (TcAdsDll.dll): the six exports that ADSConfig's cTCADSDLL
 * calls. Each request goes over AMS/TCP to port 48898 of the router named by ADS_ROUTER (IP or
 * host name, default 127.0.0.1), one connection per request, with the local NetId from
 * ADS_LOCAL_NETID (default 127.0.0.1.1.1) as source. A call returns the AMS error code of the
 * answer's header, else the result code of its data, else 0; 0x0007 (target machine not found)
 * when the router can't be reached, 0x0745 (timeout) when it doesn't answer within 5 seconds. */
#include <netdb.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#define ADSERR_TARGET_NOT_FOUND 0x0007
#define ADSERR_TIMEOUT 0x0745

static int32_t last_port = 30000;
static uint32_t invoke_id;

static void local_net_id(uint8_t net_id[6])
{
    const char *text = getenv("ADS_LOCAL_NETID");
    unsigned part[6] = {127, 0, 0, 1, 1, 1};
    if (text)
        sscanf(text, "%u.%u.%u.%u.%u.%u", &part[0], &part[1], &part[2], &part[3], &part[4], &part[5]);
    for (int i = 0; i < 6; i++)
        net_id[i] = (uint8_t)part[i];
}

static void put16(uint8_t *at, uint32_t value) { at[0] = value; at[1] = value >> 8; }
static void put32(uint8_t *at, uint32_t value) { put16(at, value); put16(at + 2, value >> 16); }
static uint32_t get32(const uint8_t *at) { return at[0] | at[1] << 8 | at[2] << 16 | (uint32_t)at[3] << 24; }

static int connect_router(void)
{
    const char *router = getenv("ADS_ROUTER");
    struct addrinfo hints = {0}, *found;
    struct timeval timeout = {5, 0};
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(router ? router : "127.0.0.1", "48898", &hints, &found) != 0)
        return -1;
    int s = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(s, SOL_SOCKET, SO_RCVTIMEO, &timeout, sizeof timeout);
    setsockopt(s, SOL_SOCKET, SO_SNDTIMEO, &timeout, sizeof timeout);
    if (connect(s, found->ai_addr, found->ai_addrlen) != 0) {
        close(s);
        s = -1;
    }
    freeaddrinfo(found);
    return s;
}

static int receive_all(int s, uint8_t *buffer, size_t length)
{
    for (size_t done = 0; done < length;) {
        ssize_t got = recv(s, buffer + done, length - done, 0);
        if (got <= 0)
            return -1;
        done += got;
    }
    return 0;
}

/* Sends one request to the address (6-byte NetId, u16 port) and hands back the answer's data,
 * which the caller frees. */
static int32_t request(int32_t port, const uint8_t *address, uint16_t command, const uint8_t *data,
                       uint32_t length, uint8_t **answer, uint32_t *answer_length)
{
    uint8_t *packet = calloc(1, 38 + length), header[38];
    put32(packet + 2, 32 + length);
    memcpy(packet + 6, address, 8);
    local_net_id(packet + 14);
    put16(packet + 20, (uint32_t)port);
    put16(packet + 22, command);
    put16(packet + 24, 4);
    put32(packet + 26, length);
    put32(packet + 34, ++invoke_id);
    memcpy(packet + 38, data, length);

    *answer = NULL;
    int s = connect_router();
    if (s < 0) {
        free(packet);
        return ADSERR_TARGET_NOT_FOUND;
    }
    int sent = send(s, packet, 38 + length, 0) == (ssize_t)(38 + length);
    free(packet);
    if (!sent || receive_all(s, header, 38) != 0) {
        close(s);
        return ADSERR_TIMEOUT;
    }
    *answer_length = get32(header + 26);
    *answer = malloc(*answer_length + 1);
    int complete = receive_all(s, *answer, *answer_length) == 0;
    close(s);
    if (get32(header + 30) != 0)
        return (int32_t)get32(header + 30);
    if (!complete)
        return ADSERR_TIMEOUT;
    if (*answer_length >= 4)
        return (int32_t)get32(*answer);
    return 0;
}

int32_t AdsPortOpenEx(void)
{
    return ++last_port;
}

int32_t AdsPortCloseEx(int32_t port)
{
    (void)port;
    return 0;
}

int32_t AdsGetLocalAddressEx(int32_t port, uint8_t *address)
{
    local_net_id(address);
    put16(address + 6, (uint32_t)port);
    return 0;
}

int32_t AdsSyncReadStateReqEx(int32_t port, const uint8_t *address, uint16_t *ads_state, uint16_t *device_state)
{
    uint8_t *answer;
    uint32_t length;
    int32_t error = request(port, address, 4, NULL, 0, &answer, &length);
    if (error == 0 && length >= 8) {
        *ads_state = answer[4] | answer[5] << 8;
        *device_state = answer[6] | answer[7] << 8;
    }
    free(answer);
    return error;
}

int32_t AdsSyncReadDeviceInfoReqEx(int32_t port, const uint8_t *address, char *name, uint8_t *version)
{
    uint8_t *answer;
    uint32_t length;
    int32_t error = request(port, address, 1, NULL, 0, &answer, &length);
    if (error == 0 && length >= 24) {
        memcpy(version, answer + 4, 4);
        memcpy(name, answer + 8, 16);
    }
    free(answer);
    return error;
}

int32_t AdsSyncReadReqEx2(int32_t port, const uint8_t *address, uint32_t group, uint32_t offset,
                          uint32_t length, void *data, uint32_t *bytes_read)
{
    uint8_t read_request[12], *answer;
    uint32_t answer_length;
    put32(read_request, group);
    put32(read_request + 4, offset);
    put32(read_request + 8, length);
    int32_t error = request(port, address, 2, read_request, 12, &answer, &answer_length);
    *bytes_read = 0;
    if (error == 0 && answer_length >= 8) {
        uint32_t count = get32(answer + 4);
        if (count > length)
            count = length;
        if (count > answer_length - 8)
            count = answer_length - 8;
        memcpy(data, answer + 8, count);
        *bytes_read = count;
    }
    free(answer);
    return error;
}
