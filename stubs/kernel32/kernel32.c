/*
 * Stand-in for the Windows kernel32 calls that FileMapping makes, on POSIX calls.
 * Built as libkernel32.so; App.config maps kernel32.dll to it under Mono.
 * A handle is a file descriptor; views are read-only.
 */
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

/* The 32-bit SYSTEM_INFO layout that FileMapping declares: ten 32-bit fields. */
typedef struct {
	uint32_t oem_id;
	uint32_t page_size;
	uint32_t min_address;
	uint32_t max_address;
	uint32_t processor_mask;
	uint32_t processors;
	uint32_t processor_type;
	uint32_t allocation_granularity;
	uint32_t processor_level;
	uint32_t processor_revision;
} system_info;

#define MAX_VIEWS 64
static struct { void *address; size_t length; } views[MAX_VIEWS];

void GetSystemInfo(system_info *si)
{
	memset(si, 0, sizeof(*si));
	si->page_size = (uint32_t)sysconf(_SC_PAGESIZE);
	si->processors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
	si->allocation_granularity = 65536;
}

intptr_t CreateFile(const char *filename, uint32_t access, uint32_t share, int security,
	uint32_t disposition, uint32_t attributes, void *template_file)
{
	int fd = open(filename, O_RDONLY);
	return fd < 0 ? (intptr_t)-1 : (intptr_t)fd;
}

uint32_t GetFileSize(intptr_t file, uint32_t *size_high)
{
	struct stat st;
	if (fstat((int)file, &st) != 0)
		st.st_size = 0;
	*size_high = (uint32_t)((uint64_t)st.st_size >> 32);
	return (uint32_t)st.st_size;
}

/* The mapping object is a second descriptor of the file, so each handle is closed once. */
intptr_t CreateFileMapping(intptr_t file, void *attributes, uint32_t protect,
	uint32_t size_high, uint32_t size_low, const char *name)
{
	int fd = dup((int)file);
	return fd < 0 ? 0 : (intptr_t)fd;
}

void *MapViewOfFile(intptr_t mapping, uint32_t access, uint32_t offset_high, uint32_t offset_low,
	uint32_t length)
{
	off_t offset = (off_t)(((uint64_t)offset_high << 32) | offset_low);
	void *p;
	int i;
	if (length == 0)
		return NULL;
	p = mmap(NULL, length, PROT_READ, MAP_SHARED, (int)mapping, offset);
	if (p == MAP_FAILED)
		return NULL;
	for (i = 0; i < MAX_VIEWS; i++) {
		if (views[i].address == NULL) {
			views[i].address = p;
			views[i].length = length;
			return p;
		}
	}
	munmap(p, length);
	return NULL;
}

int UnmapViewOfFile(void *address)
{
	int i;
	for (i = 0; i < MAX_VIEWS; i++) {
		if (views[i].address == address && address != NULL) {
			munmap(address, views[i].length);
			views[i].address = NULL;
			return 1;
		}
	}
	return 0;
}

int CloseHandle(intptr_t handle)
{
	return close((int)handle) == 0;
}

void RtlMoveMemory(void *dest, const void *src, uint32_t length)
{
	memmove(dest, src, length);
}
